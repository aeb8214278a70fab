// Stand-in for the platform's Kingdee.BOS.Core.Bill.PushBusinessServiceArgs: what a form business service gets when it runs on converted bills.
using System;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.Bill
{
    public class PushBusinessServiceArgs : EventArgs
    {
        public PushBusinessServiceArgs(Context context, BusinessInfo businessInfo, ExtendedDataEntitySet dataEntitySet, Entity entity, FormBusinessService formBusinessService, FunctionManage funcLib)
        {
            this.Context = context;
            this.BusinessInfo = businessInfo;
            this.DataEntitySet = dataEntitySet;
            this.Entity = entity;
            this.FormBusinessService = formBusinessService;
            this.FuncLib = funcLib;
            if (formBusinessService != null && !string.IsNullOrWhiteSpace(formBusinessService.PreCondition))
            {
                this.PreConditionExpression = formBusinessService.PreCondition;
            }
        }

        public Context Context { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public ExtendedDataEntitySet DataEntitySet { get; private set; }

        public Entity Entity { get; private set; }

        public FormBusinessService FormBusinessService { get; private set; }

        public FunctionManage FuncLib { get; private set; }

        // The service's precondition; null when it has none.
        public string PreConditionExpression { get; set; }

        public ExtendedDataEntity DataEntity { get; set; }

        public IDynamicFormModel Model { get; set; }

        public DynamicRowModel DynamicRowModel { get; set; }

        public OperateOption Option { get; set; }
    }
}
