/*
 * Base save service that prepares data entities before the inherited execution pipeline runs, and
 * that turns validation results into a pass or fail decision. Initialize may switch on bulk copy
 * through the operate option. Excute fires the plug-ins' before-save event, assigns primary keys
 * and fills each entity's master ID from its key, then hands off to the base Excute. Validate runs
 * the base checks and uses the option flags to decide whether warnings are ignored, whether errors
 * throw, or whether errors are copied into the operation result as fatal entries. RollbackStatus
 * calls ComputeRepairNo after the base rollback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 抽象的维护数据服务
    /// </summary>
    public abstract class AbstractSave : AbstractOprerationService
    {
        public AbstractSave(Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// 高级接口 - 选择批量插入
        /// </summary>
        /// <param name="info"></param>
        /// <param name="operation"></param>
        public override void Initialize(BusinessInfo info, string operation, OperateOption option = null)
        {
            // The bulk-copy flag is set only when an option object exists to carry it and the form
            // is marked for bulk insert. With a null option the base behaviour is unchanged.
            if (option != null && info.GetForm().IsBulkInsert == BulkInsertType.Yes)
            {
                // 系统待处理，不支持批量插入
                var xmlField = info.Elements.FirstOrDefault(o => o is XMLField);
                // Only forms with no XMLField element get the flag. A single XMLField anywhere in
                // Elements keeps the normal insert path.
                if (xmlField == null)
                {
                    option.SetVariableValue("BulkCopy", true);
                }
            }
            // Called last, so the option handed to the base already holds any BulkCopy value set
            // above.
            base.Initialize(info, operation, option);
        }

        /// <summary>
        /// 构造服务操作结果
        /// </summary>
        /// <returns></returns>
        protected override IOperationResult CreateOperationResult()
        {
            // The entity list start index is passed with the entities, so result entries can be
            // related back to their positions.
            return new SaveOperationResult(this.DataEntities, this._entityListStartIndex);
        }

        /// <summary>
        /// 增加校验错误
        /// </summary>
        private void AddValidtionErrors()
        {
            // For each entity, this finds the first validation error whose BillPKID equals the
            // entity's Id as a string and adds one fatal OperateResult for it. An entity with
            // several errors yields only the first message. An entity with no error adds nothing.
            for (int i = 0; i < this.DataEntities.Length; i++)
            {
                // Convert.ToString turns a null Id into an empty string, so such an entity matches
                // only errors whose BillPKID is empty.
                var sFaulDymObjectID = Convert.ToString(this.DataEntities[i]["Id"]);
                int errorIndex = -1;
                for (var index = 0; index < this.OperationResult.ValidationErrors.Count(); index++)
                {
                    if (this.OperationResult.ValidationErrors[index].BillPKID == sFaulDymObjectID)
                    {
                        //单据出问题
                        errorIndex = index;
                        break;
                    }
                }
                if (errorIndex != -1)
                {
                    var result = new OperateResult()
                    {
                        DataEntityIndex = this.OperationResult.ValidationErrors[errorIndex].DataEntityIndex,
                        MessageType = MessageType.Fatal,
                        SuccessStatus = false,
                        PKValue = sFaulDymObjectID,
                        Message = this.OperationResult.ValidationErrors[errorIndex].Message
                    };
                    var opResult = result;
                    // IsSuccess is cleared as soon as any entity has a matching error, and it is
                    // never set back to true here.
                    OperationResult.IsSuccess = false;
                    this.OperationResult.OperateResult.Add(opResult);
                }
            }
        }

        protected override bool Validate()
        {
            // The base return value is not used. The decision rests only on the contents of
            // ValidationErrors.
            base.Validate();

            if (this.OperationResult.ValidationErrors.Count > 0)
            {
                // With IgnoreWarning on, warnings alone pass. For example, two warnings return
                // true, but two warnings plus one Error fail.
                if (OperateOptionUtils.GetIgnoreWarning(this.Option))
                {
                    if (this.OperationResult.ValidationErrors.Count(p => p.Level != ErrorLevel.Warning) > 0)
                    {
                        if (OperateOptionUtils.GetIsThrowValidationInfo(this.Option))
                        {
                            // The exception carries every validation error, including warnings,
                            // not only the non-warning ones.
                            throw new ValidationException(ResManager.LoadKDString("校验出多个错误", "002002030002110", SubSystemType.BOS),
                                this.OperationResult.ValidationErrors.ToArray());
                        }
                        return false;
                    }
                    return true;
                }

                // Without IgnoreWarning, any entry, even a single warning, fails validation. When
                // the throw flag is set on this path, the errors are copied into OperateResult
                // rather than thrown.
                if (OperateOptionUtils.GetIsThrowValidationInfo(this.Option))
                {
                    this.AddValidtionErrors();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 修改，回滚用户状态的扩展点
        /// </summary>
        protected override void RollbackStatus(DynamicObject[] objs, string oldStatusValue)
        {
            base.RollbackStatus(objs, oldStatusValue);
            // ComputeRepairNo runs on the same objects after the base has restored their status.
            ComputeRepairNo(objs);
        }

        /// <summary>
        /// 批量插入操作
        /// </summary>
        /// <param name="dataEntities">操作的实例数据包</param>
        public override IOperationResult Excute(DynamicObject[] dataEntities)
        {
            BeforeDoSaveExecuteEventArgs args = new BeforeDoSaveExecuteEventArgs(dataEntities);
            // Plug-ins see the entities before primary keys and master IDs are assigned below.
            this.PlugInProxy.FireBeforeDoSaveExecute(args);
            // The type is taken from the first entity, so an empty array throws
            // IndexOutOfRangeException, and every entity is treated as sharing that type.
            var dfType = dataEntities[0].DynamicObjectType;
            var seqReader = new SequenceReader(this.Context);
            seqReader.AutoSetPrimaryKey(dataEntities, dfType);
            //设置MasterId
            SetMasterID(dataEntities);
            // By this point keys and master IDs are in place for the base execution.
            return base.Excute(dataEntities);
        }


        /// <summary>
        /// 设置MasterId
        /// </summary>
        /// <param name="dataEntities"></param>
        protected void SetMasterID(DynamicObject[] dataEntities)
        {
            // For each entity, this looks for the property named FormConst.MASTER_ID and copies
            // the primary key into it only when its value is null, blank or "0". An existing value
            // such as "1001" is kept. Entities whose type lacks that property are left untouched.
            DynamicProperty pkProperty;
            foreach (var item in dataEntities)
            {
                pkProperty = item.DynamicObjectType.PrimaryKey;
                foreach (var property in item.DynamicObjectType.Properties)
                {
                    if (property.Name == FormConst.MASTER_ID)
                    {
                        if (property.GetValue(item) != null && !string.IsNullOrWhiteSpace(property.GetValue(item).ToString())
                        && property.GetValue(item).ToString() != "0")
                        {
                            break;
                        }
                        else
                        {
                            // Excute calls AutoSetPrimaryKey first, so a new entity gets its
                            // freshly assigned key as its master ID.
                            property.SetValue(item, pkProperty.GetValue(item));
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 注册工作流插件
        /// </summary>
        protected void RegisterWorkflowPlugIn(OperateOption option)
        {
            bool workflowSavePlugIn;
            // Registration happens whenever the option holds a "workflowHandled" variable readable
            // as bool. Its true or false value is not read.
            if (option != null && option.TryGetVariableValue("workflowHandled", out workflowSavePlugIn))
            {
                //注册工作流插件
                var workflowSavePlugInType = TypesContainer.GetOrRegister(@"Kingdee.BOS.Workflow.App.Core.PlugIn.SavePlugIn,Kingdee.BOS.Workflow.App.Core");
                if (workflowSavePlugInType != null)
                {
                    var savePlugIn = (AbstractOperationServicePlugIn)Activator.CreateInstance(workflowSavePlugInType);
                    // The plug-in receives this service's context, business info, operation and
                    // option before it joins the proxy.
                    savePlugIn.SetContext(Context, this.BusinessInfo, this.FormOperation, this.Option);
                    this.PlugInProxy.RegisterPlugIn(savePlugIn);
                }
            }
        }
    }
}
