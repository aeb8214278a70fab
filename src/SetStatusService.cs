/*
 * Turns a list operation into a bill status change. It checks that the form metadata defines a
 * header table, the named operation, a status-conversion item and the status field that item
 * points to. It then hands the work to one of three executors, chosen by the kind of entity that
 * holds the status field. Header-level conversion receives only the de-duplicated bill ids. Entry
 * and sub-entry conversion also receive the original bill/entry pairs, so they can target
 * individual rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 设置状态的服务
    /// </summary>
    public class SetStatusService : OperationService, ISetStatusService
    {
        /// <summary>
        /// 单据状态转换
        /// </summary>
        /// <param name="ctx">Kingdee.BOS上下文</param>
        /// <param name="businessInfo">业务数据  元数据信息</param>
        /// <param name="pkEntryIds">单据内码,ListShowParameter.PrimaryKeyEntityIdList</param>
        /// <param name="paras">参数，通常是当前登陆人</param>
        /// <param name="operationNumber">操作代码</param>
        /// <param name="option">操作选项</param>
        /// <returns></returns>
        public virtual IOperationResult SetBillStatus(Context ctx, BusinessInfo businessInfo, List<KeyValuePair<object, object>> pkEntryIds, List<object> paras, string operationNumber, OperateOption option = null)
        {
            // Keys are bill ids and values are entry ids, so a bill selected through several
            // entries appears once here; for pairs (100,1),(100,2),(101,3) this yields [100,101].
            object[] ids = pkEntryIds.Select(Id => Id.Key).Distinct().ToArray();
            if (businessInfo != null)
            {
                // Entity 0 is the bill header, and every executor needs its table, so a form
                // without one is rejected before any operation lookup.
                Entity entity = businessInfo.GetEntity(0);
                if (string.IsNullOrEmpty(entity.TableName))
                {
                    throw new ApplicationException(string.Format(ResManager.LoadKDString("表单{0}未定义单据头对应的表，不能状态转换。请尝试在BOS设计器中定义表名称。", "002002030008077", SubSystemType.BOS, new object[0]), businessInfo.GetForm().Name));
                }

                FormOperation operation = businessInfo.GetForm().GetOperation(operationNumber);
                if (operation == null)
                {
                    throw new ApplicationException(string.Format(ResManager.LoadKDString("表单{0}未定义操作或上下文参数中未指定操作代码，不能进行状态转换。", "002002030002158", SubSystemType.BOS, new object[0]), businessInfo.GetForm().Name));
                }
                // The operation's parameter must be a status-conversion item; its ConvertStatusKey
                // names the field whose value will be changed.
                StatusConvertItem statusConverter = operation.Parmeter as StatusConvertItem;
                if (statusConverter == null)
                {
                    throw new ApplicationException(string.Format(ResManager.LoadKDString("表单{0}操作未定义状态转换项，不能进行状态转换。", "002002030002161", SubSystemType.BOS, new object[0]), businessInfo.GetForm().Name));
                }
                // The null check covers only a key that matches no field; a field of another type
                // makes the cast throw instead.
                BillStatusField fieldBillStatus = (BillStatusField)businessInfo.GetField(statusConverter.ConvertStatusKey);
                if (fieldBillStatus == null)
                {
                    throw new ApplicationException(string.Format(ResManager.LoadKDString("表单{0}不存状态字段，不能进行状态转换。", "002002030002164", SubSystemType.BOS, new object[0]), businessInfo.GetForm().Name));
                }

                // A status on the header or a sub-header changes the whole bill, so the executor
                // receives just the distinct bill ids.
                if (fieldBillStatus.Entity is HeadEntity || fieldBillStatus.Entity is SubHeadEntity)
                {
                    SetStatus status = new SetStatus(ctx);
                    status.Initialize(businessInfo, operationNumber, option, paras);
                    return status.Excute(ids);
                }
                else if (fieldBillStatus.Entity is SubEntryEntity)
                {
                    // A sub-entry status needs the full pairs from pkEntryIds to know which rows
                    // to change; Excute still gets the distinct bill ids.
                    SetSubEntryStatus status = new SetSubEntryStatus(ctx);
                    status.Initialize(businessInfo, operationNumber, option, pkEntryIds, paras);
                    return status.Excute(ids);
                }
                else
                {
                    // Any other entity kind is handled as an ordinary entry-level status.
                    SetEntryStatus status = new SetEntryStatus(ctx);
                    status.Initialize(businessInfo, operationNumber, option, pkEntryIds, paras);
                    return status.Excute(ids);
                }
            }
            // Reached only when businessInfo is null, since every non-null path above returns or
            // throws.
            throw new ApplicationException(ResManager.LoadKDString("未定义业务元数据，不能进行状态转换。", "002002030002167", SubSystemType.BOS, new object[0]));
        }
    }
}
