/*
 * Runs audit and un-audit status transitions on bill records through a SetStatus operation built
 * from form metadata. Each public entry point rejects a null billInfo, picks the form operation
 * whose OperationId matches the audit or un-audit constant, and builds a two-item parameter list.
 * Overloads take either primary-key values or loaded DynamicObject entities, and each routes to
 * the matching private Excute. Excute validates the metadata, initializes a new SetStatus with the
 * operation and parameters, and executes it. Any validation failure throws ApplicationException
 * with a localized message that names the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StatusElement;


namespace Kingdee.BOS.App.Core
{
    public class AuditService : IAuditService
    {
        /// <summary>
        /// The Audit overloads search the form's operations for id 1 and the UnAudit overloads for
        /// id 26.
        /// </summary>
        private const long AuditOperationId = 1L;
        private const long UnAuditOperationId = 26L;

        public virtual IOperationResult Audit(Context ctx, BusinessInfo billInfo, object[] PKIds, Orm.OperateOption option)
        {
            // This check must come first, because the next statement calls GetForm on billInfo.
            CheckeBillInfo(billInfo);
            // FirstOrDefault yields null when the form has no operation with this id. That null is
            // not handled here; CheckOperation reports it inside Excute.
            FormOperation formOperation = (from p in billInfo.GetForm().FormOperations
                                           where p.OperationId == AuditOperationId
                                           select p).FirstOrDefault<FormOperation>();
            List<object> paras = new List<object>();
            // The first parameter is "1" in both audit overloads and "2" in both un-audit
            // overloads, and the second is an empty string in all four. The list goes unchanged to
            // SetStatus.Initialize.
            paras.Add("1");
            paras.Add("");
            return this.Excute(ctx, billInfo, formOperation, PKIds, option, paras);
        }

        public virtual IOperationResult UnAudit(Context ctx, BusinessInfo billInfo, object[] PKIds, Orm.OperateOption option)
        {
            CheckeBillInfo(billInfo);
            FormOperation formOperation = (from p in billInfo.GetForm().FormOperations
                                           where p.OperationId == UnAuditOperationId
                                           select p).FirstOrDefault<FormOperation>();
            List<object> paras = new List<object>();
            paras.Add("2");
            paras.Add("");
            return this.Excute(ctx, billInfo, formOperation, PKIds, option, paras);
        }

        /// <summary>
        /// Same flow as the key-based overload, but SetStatus runs on the given entities instead of
        /// loading them by primary key.
        /// </summary>
        public virtual IOperationResult Audit(Context ctx, BusinessInfo billInfo, Orm.DataEntity.DynamicObject[] dataEntities, Orm.OperateOption option)
        {
            CheckeBillInfo(billInfo);
            FormOperation formOperation = (from p in billInfo.GetForm().FormOperations
                                           where p.OperationId == AuditOperationId
                                           select p).FirstOrDefault<FormOperation>();
            List<object> paras = new List<object>();
            paras.Add("1");
            paras.Add("");
            return this.Excute(ctx, billInfo, dataEntities, option, formOperation, paras);
        }

        public virtual IOperationResult UnAudit(Context ctx, BusinessInfo billInfo, Orm.DataEntity.DynamicObject[] dataEntities, Orm.OperateOption option)
        {
            CheckeBillInfo(billInfo);
            FormOperation formOperation = (from p in billInfo.GetForm().FormOperations
                                           where p.OperationId == UnAuditOperationId
                                           select p).FirstOrDefault<FormOperation>();
            List<object> paras = new List<object>();
            paras.Add("2");
            paras.Add("");
            return this.Excute(ctx, billInfo, dataEntities, option, formOperation, paras);
        }

        private IOperationResult Excute(Context ctx, BusinessInfo billInfo, Orm.DataEntity.DynamicObject[] dataEntities, Orm.OperateOption option, FormOperation formOperation, List<object> paras)
        {
            // Validation runs before formOperation.Operation is read, so a missing operation gives
            // a descriptive exception. A new SetStatus is created on every call, so calls share no
            // operation state.
            this.CheckOperation(billInfo, formOperation);
            SetStatus op = new SetStatus(ctx);
            op.Initialize(billInfo, formOperation.Operation, option, paras);
            return op.Excute(dataEntities);
        }

        private IOperationResult Excute(Context ctx, BusinessInfo billInfo, FormOperation formOperation, object[] PKIds, Orm.OperateOption option, List<object> paras)
        {
            this.CheckOperation(billInfo, formOperation);
            SetStatus op = new SetStatus(ctx);
            op.Initialize(billInfo, formOperation.Operation, option, paras);
            return op.Excute(PKIds);
        }

        private void CheckeBillInfo(BusinessInfo billInfo)
        {
            if (billInfo == null)
            {
                // Thrown when no business metadata is supplied, so no status transition is
                // possible.
                throw new ApplicationException(ResManager.LoadKDString("未定义业务元数据，不能进行状态转换。", "002002030002167", SubSystemType.FRAMEWORK));
            }
        }

        /// <summary>
        /// The checks run in a fixed order: header table name, operation present, StatusConvertItem
        /// parameter, status field. The first one that fails throws, and no later check runs.
        /// </summary>
        private void CheckOperation(BusinessInfo billInfo, FormOperation formOperation)
        {
            // Entity 0 is treated as the bill header, and its TableName must be non-empty.
            Kingdee.BOS.Core.Metadata.EntityElement.Entity entity = billInfo.GetEntity(0);
            if (string.IsNullOrEmpty(entity.TableName))
            {
                throw new ApplicationException(string.Format(ResManager.LoadKDString("表单{0}未定义单据头对应的表，不能状态转换。请尝试在BOS设计器中定义表名称。", "002002030008077", SubSystemType.FRAMEWORK), billInfo.GetForm().Name));
            }
            if (formOperation == null)
            {
                throw new ApplicationException(string.Format(ResManager.LoadKDString("表单{0}未定义操作或上下文参数中未指定操作代码，不能进行状态转换。", "002002030002158", SubSystemType.FRAMEWORK), billInfo.GetForm().Name));
            }
            // The "as" cast gives null when the operation has no parameter or a parameter of
            // another type. Both cases lead to the same exception.
            StatusConvertItem parmeter = formOperation.Parmeter as StatusConvertItem;
            if (parmeter == null)
            {
                throw new ApplicationException(string.Format(ResManager.LoadKDString("表单{0}操作未定义状态转换项，不能进行状态转换。", "002002030002161", SubSystemType.FRAMEWORK), billInfo.GetForm().Name));
            }
            // ConvertStatusKey from the conversion item names the field to change. A null from
            // GetField passes through the cast and is reported just below.
            BillStatusField billStatusField = (BillStatusField)billInfo.GetField(parmeter.ConvertStatusKey);
            if (billStatusField == null)
            {
                throw new ApplicationException(string.Format(ResManager.LoadKDString("表单{0}不存状态字段，不能进行状态转换。", "002002030002164", SubSystemType.FRAMEWORK), billInfo.GetForm().Name));
            }
        }
    }
}
