// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.AppBusinessServiceArgs: one bill, or the rows of a batch, a business service runs on in the transaction.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class AppBusinessServiceArgs : EventArgs
    {
        public AppBusinessServiceArgs(Context context, BusinessInfo fullBusinessInfo, BusinessInfo businessInfo, DynamicObject dataEntity, FormBusinessService formBusinessService, Dictionary<string, object> actionArgs)
            : this(context, fullBusinessInfo, businessInfo, formBusinessService, actionArgs)
        {
            this.DataEntity = dataEntity;
            this.DataEntities = new ExtendedDataEntity[] { new ExtendedDataEntity(dataEntity, 0, 0) };
        }

        public AppBusinessServiceArgs(Context context, BusinessInfo fullBusinessInfo, BusinessInfo businessInfo, ExtendedDataEntity[] dataEntities, FormBusinessService formBusinessService, Dictionary<string, object> actionArgs)
            : this(context, fullBusinessInfo, businessInfo, formBusinessService, actionArgs)
        {
            this.DataEntities = dataEntities;
        }

        private AppBusinessServiceArgs(Context context, BusinessInfo fullBusinessInfo, BusinessInfo businessInfo, FormBusinessService formBusinessService, Dictionary<string, object> actionArgs)
        {
            this.Context = context;
            this.FullBusinessInfo = fullBusinessInfo;
            this.BusinessInfo = businessInfo;
            this.FormBusinessService = formBusinessService;
        }

        public Context Context { get; private set; }

        public BusinessInfo FullBusinessInfo { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public DynamicObject DataEntity { get; private set; }

        public ExtendedDataEntity[] DataEntities { get; private set; }

        public FormBusinessService FormBusinessService { get; private set; }

        public FormOperation FormOperation { get; set; }

        public OperateOption Option { get; set; }
    }
}
