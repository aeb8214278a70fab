/*
 * Deletes business documents by internal ID in three ways. A raw delete goes through
 * BusinessDataWriter inside a transaction scope. An operation-based delete resolves a
 * FormOperation from the form metadata and runs it through the Delete operation object. The third
 * way deletes entry rows in a named group, either flat or recursive. The form-ID overload only
 * loads the BusinessInfo and forwards to the metadata overload, so both use the same operation
 * lookup, and each call builds its own writer or operation object.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 删除单据的服务
    /// </summary>
    public class DeleteService : OperationService, IDeleteService
    {
        /// <summary>
        /// 根据请求的上下文删除指定的单据内码的列表。
        /// </summary>
        /// <param name="ctx">请求的上下文，用于描述请求的用户、组织、语言等；</param>
        /// <param name="Ids">要删除的单据的内码</param>
        /// <param name="dynamicObjectType">将操作的数据的类型；</param>
        /// <exception cref="Kingdee.BOS.KDException">当删除不成功时触发此异常。</exception>
        public virtual void Delete(Kingdee.BOS.Context ctx, object[] Ids, DynamicObjectType dynamicObjectType)
        {
            // Required joins any ambient transaction; Complete is reached only if the writer's
            // Delete returns without throwing, otherwise disposing the scope leaves this work
            // uncommitted.
            using (KDTransactionScope trans = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                BusinessDataWriter writer = new BusinessDataWriter(ctx);
                //逐个删除
                writer.Delete(Ids, dynamicObjectType);

                //提交事务
                trans.Complete();
            }
        }

        /// <summary>
        /// 根据请求的上下文等，删除指定的单据内码的列表。
        /// </summary>
        /// <param name="ctx">请求的上下文，用于描述请求的用户、组织、语言等；</param>
        /// <param name="info">元数据描述信息</param>
        /// <param name="Ids">要删除的单据的内码</param>
        /// <param name="option">保存选项</param>
        /// <param name="operationNumber">指定操作码</param>
        /// <returns>操作结果。</returns>
        public virtual IOperationResult Delete(Context ctx, BusinessInfo info, object[] Ids, OperateOption option, string operationNumber = "")
        {
            // A null, empty or whitespace operation number falls back to the Delete enum name, so
            // callers may omit it.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
            {
                operationNumber = FormOperationEnum.Delete.ToString();
            }
            FormOperation opt = info.GetForm().GetOperation(operationNumber);
            // Lookup order: the requested operation number, then any operation on the form with id
            // 3, then a new FormOperation named Delete with id 3 that is added to the form's
            // operation list, so later calls on the same BusinessInfo find it by id.
            if (opt == null)
            {
                //没有找到删除的操作
                opt = info.GetForm().FormOperations.Where(p => p.OperationId == 3L).FirstOrDefault();
                if (opt == null)
                {
                    //自动动状态的，使用默认的
                    opt = new FormOperation() { Operation = "Delete", OperationId = 3L };
                    info.GetForm().FormOperations.Add(opt);
                }
            }
            Delete deleteService = new Delete(ctx);
            // The resolved operation's own name, not the incoming operationNumber, is passed to
            // Initialize; after a fallback the two can differ.
            deleteService.Initialize(info, opt.Operation, option);
            return deleteService.Excute(Ids);
        }

        /// <summary>
        /// 根据表单标识加载元数据后，删除指定的单据内码的列表。
        /// </summary>
        /// <param name="ctx">请求的上下文，用于描述请求的用户、组织、语言等；</param>
        /// <param name="formid">表单标识</param>
        /// <param name="Ids">要删除的单据的内码</param>
        /// <param name="option">保存选项</param>
        /// <param name="operationNumber">指定操作码</param>
        /// <returns>操作结果。</returns>
        public virtual IOperationResult Delete(Context ctx, string formid, object[] Ids, OperateOption option, string operationNumber = "")
        {
            MetadataXmlReader reader = new MetadataXmlReader(ctx);
            // The loaded metadata is cast explicitly to FormMetadata, so metadata of another type
            // for this form ID throws InvalidCastException here.
            BusinessInfo info = ((FormMetadata)reader.Load(formid, true, true, false, 0, false)).BusinessInfo;
            return this.Delete(ctx, info, Ids, option, operationNumber);
        }

        /// <summary>
        /// 功能描述:删除表单的分录。
        /// </summary>
        /// <param name="ctx">请求的上下文，用于描述请求的用户、组织、语言等；</param>
        /// <param name="info">元描述信息</param>
        /// <param name="groupId">指定的分录</param>
        /// <param name="Ids">要删除的分录的内码集合</param>
        /// <returns>ICollection<Kingdee.BOS.OperateResult></returns>
        public virtual OperateResultCollection DeleteFormGroup(Context ctx, BusinessInfo info, string groupId, object[] Ids)
        {
            BusinessDataWriter writer = new BusinessDataWriter(ctx);
            // The writer is built from the context alone, so its entity metadata must be assigned
            // before DeleteFormGroup is called.
            writer.businessinfo = info;
            return writer.DeleteFormGroup(groupId, Ids);
        }


        /// <summary>
        /// 功能描述:递归删除表单的分录。
        /// </summary>
        /// <param name="ctx">请求的上下文，用于描述请求的用户、组织、语言等；</param>
        /// <param name="info">元描述信息</param>
        /// <param name="groupId">指定的分录</param>
        /// <param name="id">要删除的分录的内码集合</param>
        /// <returns>ICollection<Kingdee.BOS.OperateResult></returns>
        public virtual OperateResultCollection DeleteFormGroupRecursive(Context ctx, BusinessInfo info, string groupId, object id)
        {
            // Same setup as DeleteFormGroup but with a single id and the writer's recursive
            // variant; unlike the first Delete, neither group method opens a transaction scope
            // itself.
            BusinessDataWriter writer = new BusinessDataWriter(ctx);
            writer.businessinfo = info;
            return writer.DeleteFormGroupRecursive(groupId, id);
        }

    }
}
