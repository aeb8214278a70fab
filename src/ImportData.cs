/*
 * Runs a simulated bill import: validates the given objects, splits off those with validation
 * errors, and saves or drafts the rest inside the operation's transaction. Excute is the entry
 * point; it assigns primary keys, validates with the context from CreateValidateContext and
 * records failing objects in an ImportDataOperationResult. It then calls the before-transaction
 * hooks, the transaction, whose ExecuteOperatinTransaction picks DraftService or SaveService by
 * the IsTempStor option, and the after-transaction hooks. Initialize must run first, since it
 * reads that option and registers the tree-model plug-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Mobile;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 模拟单据导入接口操作类
    /// </summary>
    public class ImportData : AbstractSave
    {
        /// <summary>
        /// Read once in Initialize from the operation option of the same name, false when absent;
        /// true routes saving to the draft service.
        /// </summary>
        private bool IsTempStor;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx"></param>
        public ImportData(Context ctx) : base(ctx)
        {

        }

        public override void Initialize(BusinessInfo info, string operation, OperateOption option = null)
        {
            base.Initialize(info, operation, option);
            IsTempStor = Option.GetVariableValue<bool>("IsTempStor", false);

            // Forms in tree model get a TreeModelSavePlugIn, given this operation's context and
            // option, added to the plug-in proxy.
            if (BusinessInfo.GetForm().UseTreeModel)
            {
                TreeModelSavePlugIn treeModelSavePlugIn = new TreeModelSavePlugIn();
                treeModelSavePlugIn.SetContext(this.Context, this.BusinessInfo, this.FormOperation, this.Option);
                this.PlugInProxy.RegisterPlugIn(treeModelSavePlugIn);
            }
        }

        /// <summary>
        /// 构造一个验证上下文对象
        /// </summary>
        /// <returns></returns>
        protected override ValidateContext CreateValidateContext(bool IgnoreWarning)
        {
            FunctionManage funcLib = GetFunctionLib(Context);
            // Validation runs at TimingPoint_2 against _subBusinessInfo, which Excute defaults to
            // BusinessInfo before calling Validate.
            ValidateContext validateContext = new ValidateContext(Enum_TimingPoint.TimingPoint_2, this._subBusinessInfo, funcLib, this.FormOperation.Operation, IgnoreWarning);
            return validateContext;
        }

        /// <summary>
        /// 创建操作结果对象
        /// </summary>
        /// <returns></returns>
        protected override IOperationResult CreateOperationResult()
        {
            return new ImportDataOperationResult();
        }

        /// <summary>
        /// 模拟数据导入
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <returns></returns>
        public virtual IOperationResult Excute(DynamicObject[] dataEntities)
        {
            this.InitAppBusinessServiceContext();
            //由于会赋值pkid需要做this.DataEntities引用修改
            this.DataEntities = dataEntities;
            //生成PK
            DynamicObjectType _dynamicObjectType = dataEntities[0].DynamicObjectType;
            // The object type comes from dataEntities[0], so an empty array throws here.
            SequenceReader sequenceReader = new SequenceReader(base.Context);
            sequenceReader.AutoSetPrimaryKey(dataEntities, _dynamicObjectType);

            SetMasterID(dataEntities);

            // Both defaults are set before Validate; the result must be an
            // ImportDataOperationResult for the cast after validation to work.
            if (this._subBusinessInfo == null)
                this._subBusinessInfo = this.BusinessInfo;
            if (this.OperationResult == null)
                this.OperationResult = this.CreateOperationResult();

            //待执行数据对象
            List<DynamicObject> dynamicObjCol = new List<DynamicObject>();

            //错误数据对象
            List<DynamicObject> dynamicObjKOErrCol = new List<DynamicObject>();
            //参考DoSave
            this.Validate();
            ImportDataOperationResult operationResult = this.OperationResult as ImportDataOperationResult;
            //错误对象列表
            List<int> ErrToDeletingIndex = operationResult.ValidationErrors.GroupBy(p => p.DataEntityIndex).Select(p => p.Key).ToList();
            // Errors are grouped by DataEntityIndex, so an object with several errors is listed
            // once.
            foreach (var errEntityIndex in ErrToDeletingIndex)
            {
                dynamicObjKOErrCol.Add(dataEntities[errEntityIndex]);
            }
            //错误对象主键值列表
            List<string> errPkValueList = dynamicObjKOErrCol.Select(p => Convert.ToString(p["Id"])).ToList();
            //保存对象
            dynamicObjCol = dataEntities.Where(p => !(errPkValueList.Contains(p["Id"].ToString()))).ToList();

            // Objects are excluded by Id string rather than by index. Example: Ids 101, 102 and
            // 103 with two errors on index 1 give errPkValueList ["102"], so 101 and 103 are saved
            // and errDataObjects holds the 102 object.
            operationResult.errDataObjects = dynamicObjKOErrCol.ToArray();
            // When every object failed, no hook or transaction runs and the result carries only
            // the failures.
            if (dynamicObjCol.Count == 0)
            {
                return this.OperationResult;
            }
            else
            {
                DynamicObject[] dynamicObjectArr = dynamicObjCol.ToArray();
                // The same filtered array goes through the before hook, the transaction and the
                // after hook, in that order.
                this.InvokeFormBusinessBeforeTransaction(dynamicObjectArr);
                //操作执行
                this.CallOperatinTransaction(dynamicObjectArr);
                //新插件：执行事务后。
                this.InvokeFormBusinessAfterTransaction(dynamicObjectArr);
                return this.OperationResult;
            }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="objs"></param>
        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            // The service result is merged into OperationResult, so the ImportDataOperationResult set up
            // in Excute stays the stored result.
            if (IsTempStor)
            {
                DraftService _draftService = new DraftService();
                OperationResultExt.MergeResult(this.OperationResult, _draftService.Draft(base.Context, this.BusinessInfo, objs, this.Option, ""));
            }
            else
            {
                SaveService _saveService = new SaveService();
                OperationResultExt.MergeResult(this.OperationResult, _saveService.Save(base.Context, this.BusinessInfo, objs, this.Option, ""));
            }
        }

        /// <summary>
        /// 保存转换跟踪表数据
        /// </summary>
        /// <param name="dataObject"></param>
        private void SaveConvertData(DynamicObject[] dataObject)
        {
            // The state tracker runs only when the form defines at least one bill tracker;
            // otherwise nothing is saved.
            if (this.BusinessInfo.GetForm().BillTrackers != null &&
                this.BusinessInfo.GetForm().BillTrackers.Count > 0)
            {
                Kingdee.BOS.App.Core.StateTracker.StateTrackerApply trackerApply = new Kingdee.BOS.App.Core.StateTracker.StateTrackerApply(this.Context, this.BusinessInfo);
                trackerApply.Save(dataObject);
            }
        }
    }
}
