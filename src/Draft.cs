/*
 * Saves a bill as a draft. Before the form business runs, it sets the draft status and runs the
 * business-flow tracker's draft step, which yields a ReserveContext kept on the instance. It then
 * fills the creator and modifier fields on head and sub-head entities. Inside the transaction the
 * reserve context is applied first. The objects are then written with BusinessDataWriter, whose
 * result becomes the operation result's DataObject. A workflow plugin is registered during
 * initialization.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 暂存处理类
    /// </summary>
    public class Draft : AbstractSave
    {
        #region 字段
        /// <summary>
        /// Set by SaveConvertData before the transaction and consumed by ExecuteReserveServer
        /// inside it; null skips reserve processing.
        /// </summary>
        private ReserveContext _reserveContext;
        #endregion
        public Draft(Kingdee.BOS.Context ctx) : base(ctx) { }

        #region 方法
        public override void Initialize(Kingdee.BOS.Core.Metadata.BusinessInfo info, string operation, OperateOption option = null)
        {
            base.Initialize(info, operation, option);

            this.RegisterWorkflowPlugIn(option);
        }

        #region 业务流程跟踪--暂存操作
        /// <summary>
        /// The three steps run in this order each time. The reserve context captured by the tracker
        /// step is what the transaction step later applies.
        /// </summary>
        protected override void BeforeInvokeFormBusiness(Kingdee.BOS.Orm.DataEntity.DynamicObject[] objs)
        {
            //设置暂存状态
            SetBillStatus(objs, "", false);
            //业务流程跟踪--暂存操作
            SaveConvertData(objs);
            //保存填充时间和操作人（如果没有填充）
            InitDateInfo(objs);
        }
        #endregion

        /// <summary>
        /// 执行保存操作
        /// </summary>
        /// <param name="objs"></param>
        protected override void ExecuteOperatinTransaction(Kingdee.BOS.Orm.DataEntity.DynamicObject[] objs)
        {
            //先执行预留
            ExecuteReserveServer();
            // 需要后续查询，因此记录原始对象
            SaveOperationResult result = (SaveOperationResult)OperationResult;
            // The cast requires the operation result to be a SaveOperationResult. The objects
            // returned by the writer replace DataObject, so later queries see the saved objects.
            var writer = new BusinessDataWriter(this.Context);
            result.DataObject = writer.Save(this.BusinessInfo, objs, this.Option);
        }

        #region 业务流程跟踪--暂存操作
        /// <summary>
        /// 业务流程跟踪--暂存操作
        /// </summary>
        /// <param name="objs"></param>
        private void SaveConvertData(DynamicObject[] objs)
        {
            // Uses the sub-business info when one is present. The network-control request is
            // created once and shared with the tracker.
            BusinessFlowTrackerApply convertApply = new BusinessFlowTrackerApply(base.Context, _subBusinessInfo ?? this.BusinessInfo, this.Option);
            convertApply.IsReleaseAfterOperation = true;
            convertApply.NetWorkCtrlResults = WB_NetWorkCtrlResults;
            if (BFNetworkCtrlRequest == null)
            {
                BFNetworkCtrlRequest = new BFNetworkCtrlRequest();
            }
            convertApply.BFNetworkCtrlRequest = this.BFNetworkCtrlRequest;
            convertApply.Draft(objs);
            _reserveContext = convertApply.ReserveContext;
        }
        #endregion

        #region
        /// <summary>
        /// 执行预留处理(暂存)
        /// </summary>
        private void ExecuteReserveServer()
        {
            // Returns without doing anything when the tracker produced no reserve context or no
            // sheets.
            if (_reserveContext == null || _reserveContext.Sheets == null)
            {
                return;
            }
            ReserveApply apply = new ReserveApply(Context, _reserveContext);
            apply.Execute();

        }
        #endregion

        #region
        /// <summary>
        /// 保存填充时间和操作人（如果没有填充）
        /// </summary>
        /// <param name="objs"></param>
        private void InitDateInfo(DynamicObject[] objs)
        {
            CreateDateField cdf = null;
            ModifyDateField mdf = null;
            CreaterField cf = null;
            ModifyerField mf = null;
            // Only fields on head or sub-head entities are considered. If several fields of one
            // kind exist, the last one in the field list is the one that gets filled.
            var curPropty = BusinessInfo.GetFieldList().Where(p => (p.Entity is HeadEntity || p.Entity is SubHeadEntity) && (p is CreateDateField || p is CreaterField || p is ModifyDateField || p is ModifyerField)).ToList();
            foreach (Field field in curPropty)
            {
                if (field is CreateDateField)
                {
                    cdf = field as CreateDateField;
                }
                else if (field is CreaterField)
                {
                    cf = field as CreaterField;
                }
                else if (field is ModifyDateField)
                {
                    mdf = field as ModifyDateField;
                }
                else if (field is ModifyerField)
                {
                    mf = field as ModifyerField;
                }
            }
            // The server time and the current user id are read once, so every object in the batch
            // gets the same values.
            TimeService service = new TimeService();
            DateTime date = service.GetSystemDateTime(base.Context);
            long userId = base.Context.UserId;

            foreach (DynamicObject dataEntity in objs)
            {
                if (cdf != null)
                {
                    DynamicObject objHead = GetHeadObject(cdf, dataEntity);
                    if (objHead != null)
                    {
                        // The creation date is written only when the stored value is empty, so an
                        // existing creation date is kept.
                        DateTime createTime = Convert.ToDateTime(cdf.DynamicProperty.GetValue(objHead));
                        if (ObjectUtils.IsNullOrEmpty(createTime))
                        {
                            cdf.DynamicProperty.SetValue(objHead, date);
                        }
                    }
                }
                if (cf != null)
                {
                    DynamicObject objHead = GetHeadObject(cf, dataEntity);
                    if (objHead != null)
                    {
                        // The creator id is filled only when it reads as 0; Convert.ToInt64 also
                        // turns a null value into 0.
                        long createer = Convert.ToInt64(cf.RefIDDynamicProperty.GetValue(objHead));
                        if (createer == 0)
                        {
                            cf.RefIDDynamicProperty.SetValue(objHead, userId);
                        }
                    }
                }
                if (mdf != null)
                {
                    DynamicObject objHead = GetHeadObject(mdf, dataEntity);
                    if (objHead != null)
                    {
                        // The modify date and the modifier are overwritten on every draft save,
                        // unlike the creation fields.
                        mdf.DynamicProperty.SetValue(objHead, date);
                    }
                }
                if (mf != null)
                {
                    DynamicObject objHead = GetHeadObject(mf, dataEntity);
                    if (objHead != null)
                    {
                        mf.RefIDDynamicProperty.SetValue(objHead, userId);
                    }
                }

            }
        }

        /// <summary>
        /// 获取实体头部对象
        /// </summary>
        /// <param name="field"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private DynamicObject GetHeadObject(Field field, DynamicObject obj)
        {
            // Head fields live on the root object. For a sub-head, the first row of its collection
            // is used; an empty or missing collection returns null, and the field is skipped.
            DynamicObject objHead = obj;
            if (field.Entity is SubHeadEntity)
            {
                DynamicObjectCollection dataEntities = field.Entity.DynamicProperty.GetValue(obj) as DynamicObjectCollection;
                if (dataEntities != null && dataEntities.Count > 0)
                {
                    objHead = dataEntities[0];
                }
                else
                {
                    objHead = null;
                }
            }
            return objHead;
        }
        #endregion

        #endregion
    }
}
