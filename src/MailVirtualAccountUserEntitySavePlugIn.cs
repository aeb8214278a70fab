/*
 * Save-operation plug-in that adds a validator rejecting a virtual-account user entry when another
 * row in T_BAS_MAILSENDACCOUNT already links the same user to the same send account. The plug-in
 * registers the validator against the first entry of the business info. The validator checks each
 * data entity with a parameterised lookup and records one error per duplicate.
 */
using System.ComponentModel;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    ///     虚拟帐户用户保存插件
    /// </summary>
    [HotUpdate]
    [Description("虚拟帐户用户保存插件")]
    public class MailVAUserEntitySavePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 增加校验
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);

            // The validator is bound to the first entry's key, so its errors attach to that
            // entity.
            var validator = new MailVAUserEntitySaveValidator {
                EntityKey = this.BusinessInfo.Entrys[0].Key
            };
            e.Validators.Add(validator);
        }
    }

    /// <summary>
    /// 邮件虚拟帐户用户保存校验
    /// 校验邮件虚拟帐户、子帐户的唯一性
    /// </summary>
    [HotUpdate]
    internal class MailVAUserEntitySaveValidator : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // A null or empty batch passes without any lookups.
            if (ListUtils.IsEmpty(dataEntities))
            {
                return;
            }

            // The message is loaded once and reused for every duplicate.
            string errMsg = ResManager.LoadKDString("该记录已存在，不需要重复保存。", "00215132030033472", SubSystemType.BOS);
            foreach (var extendedDataEntity in dataEntities)
            {
                // The value of the entity's first property serves as the display identifier in the
                // error.
                string identifier = ObjectUtils.Object2String(extendedDataEntity.DataEntity[0]);
                // Missing or unconvertible ids become 0.
                long userId = ObjectUtils.Object2Int64(extendedDataEntity.DataEntity["FUserId_Id"], 0);
                int wfSendAccount = ObjectUtils.Object2Int(extendedDataEntity.DataEntity["FWFSendAccount_Id"], 0);

                // A new, unsaved entity has id 0, so every stored row with the same user and
                // account counts against it.
                long id = ObjectUtils.Object2Int64(extendedDataEntity.DataEntity["Id"], 0);
                // Any other existing row for the same user and send account is reported; the
                // row being saved again is not counted.
                if (this.IsExists(userId, wfSendAccount, id))
                {
                    // The error is raised on the "Id" field, with the entity's index used for both
                    // index arguments.
                    var errorInfo = new ValidationErrorInfo("Id", identifier, extendedDataEntity.DataEntityIndex, extendedDataEntity.DataEntityIndex, identifier, errMsg, errMsg);
                    validateContext.AddError(extendedDataEntity.DataEntity, errorInfo);
                }
            }
        }

        private bool IsExists(long userId, int wfSendAccount, long id)
        {
            string sql = @"SELECT FID FROM T_BAS_MAILSENDACCOUNT WHERE FUSERID=@FUSERID AND FWFSENDACCOUNT=@FWFSENDACCOUNT AND FID<>@FID";

            // The scalar is the first matching FID, or the default 0 when nothing matches, so any
            // positive id means a duplicate; for example, saving row 12 for user 5 and account 3
            // while row 9 holds 5 and 3 returns 9, which is true.
            return DBUtils.ExecuteScalar<int>(this.Context, sql, 0, new SqlParam("FUSERID", KDDbType.Int64, userId), new SqlParam("FWFSENDACCOUNT", KDDbType.Int32, wfSendAccount), new SqlParam("FID", KDDbType.Int64, id)) > 0;
        }
    }
}
