/*
 * Manages one passport row in T_SEC_SIMPLEPASSPORT, keyed by a fixed app id, and builds
 * mail-processing auto-login links from it. EnableMailProcess creates the row through the
 * permission service when it is absent, then marks it active and sets its validity.
 * DisableMailProcess marks an existing row forbidden. CreateApprovalUrl reads the secret of the
 * active row and signs database id, user name, app id, secret and timestamp with SHA1. It packs
 * them into a V1 pipe string or V2 JSON, chosen by configuration, and sends the Base64 result as
 * the ud query value, so disabling makes later links empty.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Warn;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Security;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 邮件处理服务
    /// </summary>
    public class EMailMsgProcessService : IEMailMsgProcessService
    {
        /// <summary>
        /// Every query and the created passport use this value to find the same row, so all methods
        /// here must agree on it.
        /// </summary>
        private const string MailProcessAppId = "BMMailApprovalApp";
        public void EnableMailProcess(Context ctx, double validityDays)
        {
            if (!MailProcessPassportExists(ctx))
            {
                // 如果指定AppId对应的记录不存在，则创建之
                var permService = ServiceFactory.GetPermissionInnerService(ctx);
                // 创建SimplePassport
                var pp = new SimplePassport
                {
                    AppId = MailProcessAppId,
                    AppName = ResManager.LoadKDString("邮件处理", "00215132030033748", SubSystemType.BOS, new object[0]),
                    DbId = ctx.DBId,
                    UserName = ctx.UserName,
                    UserId = ctx.UserId
                };
                // The update below matches rows only by this app id, so it has an effect only once
                // this call has stored such a row.
                permService.GenerateSimplePassportCertificate(ctx, pp);
            }
            // 重新启用使用状态，并重新设置有效期
            string sql = @"UPDATE T_SEC_SIMPLEPASSPORT SET FFORBIDSTATUS='A',FVALIDITYTIME=@FVALIDITYTIME WHERE FAPPID=@FAPPID";
            // Runs whether or not the row was just created, so a repeated Enable re-activates a
            // forbidden row and resets its validity. The validity is stored in minutes: 7 days
            // gives 7 * 24 * 60 = 10080.
            DBUtils.Execute(ctx, sql, new List<SqlParam>
            {
                new SqlParam("@FVALIDITYTIME", KDDbType.Decimal, validityDays * 24 * 60),
                new SqlParam("@FAPPID", KDDbType.String, MailProcessAppId)
            });
        }
        public void DisableMailProcess(Context ctx)
        {
            // 停止SimplePassport的使用状态
            // 如果指定AppId对应的记录不存在，则忽略
            if (MailProcessPassportExists(ctx))
            {
                // Status 'B' hides the row from GetMailApprovalAppSecret, which reads only 'A'
                // rows, so links created afterwards are empty.
                string sql = @"UPDATE T_SEC_SIMPLEPASSPORT SET FFORBIDSTATUS='B' WHERE FAPPID=@FAPPID";
                DBUtils.Execute(ctx, sql, new SqlParam("@FAPPID", KDDbType.String, MailProcessAppId));
            }
        }
        private bool MailProcessPassportExists(Context ctx)
        {
            // The check ignores status, so a forbidden row counts as existing and Enable reuses it
            // rather than generating a new passport.
            return DBUtils.ExecuteScalar<bool>(ctx, @"SELECT 1 FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID=@FAPPID", false,
                new SqlParam("@FAPPID", KDDbType.String, MailProcessAppId));
        }
        /// <summary>
        /// 生成邮件处理的自动登录链接
        /// </summary>
        public string CreateApprovalUrl(Context ctx, string userName, string assignId, string formId, string serverUrl, string pkid)
        {
            var localeId = ctx.UserLocale.LCID;
            return DoCreateApprovalUrl(ctx, userName, assignId, formId, localeId, serverUrl, pkid);
        }
        /// <summary>
        /// Returns an empty string when the user name is empty, when no active secret exists, or
        /// when any step throws. otherargs receives the assignId passed to CreateApprovalUrl.
        /// </summary>
        private string DoCreateApprovalUrl(Context ctx, string userName, string otherargs, string formId, int localeId, string serverUrl, string pkid)
        {
            string Url;
            try
            {
                var appSecret = GetMailApprovalAppSecret(ctx);
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(appSecret))
                {
                    return string.Empty;
                }
                // AccessToken
                // AccessToken = 摘要，摘要 = 数据库ID + 用户名 + AppId + AppSecret + 时间戳 做SHA1Hash加密
                var timestamp = DateTimeFormatUtils.GetTimestamp(DateTime.Now);
                var timeStampStr = timestamp.ToString();
                var databaseId = ctx.DBId;

                // The signature covers these five values in this order, and all except the secret
                // are also sent in the payload beside it.
                string[] strArray = new string[5]
                { databaseId, userName, MailProcessAppId, appSecret, timeStampStr };
                string accessToken = SHA1Util.GetSignature(strArray);
                string mv = "V1";
                var appPluginName = "StartAppPlugin"; // 预设为StartAppPlugin
                var msTypeConfig = CommonUtil.GetTypeConfig(typeof(Context));
                var msMVConfig = new Dictionary<string, string>
                        {
                            { "Kingdee.BOS.ServiceFacade.StartApp.MacVerify,Kingdee.BOS.ServiceFacade.StartApp", "V1" },
                            { "Kingdee.BOS.ServiceFacade.StartApp.MacVerify_V2,Kingdee.BOS.ServiceFacade.StartApp", "V2" },
                            { "Default", "V2" }
                        };
                // Both checks avoid a missing-key lookup. mv stays "V1" unless the StartAppPlugin
                // setting exists and names a mapped entry; for example, a setting of "Default"
                // selects "V2".
                if (msTypeConfig.ContainsKey(appPluginName) && msMVConfig.ContainsKey(msTypeConfig[appPluginName]))
                {
                    mv = msMVConfig[msTypeConfig[appPluginName]];
                }
                string value = string.Empty;
                switch (mv)
                {
                    case "V2":
                        value = KDObjectConverter.SerializeObject(new
                        {
                            dbid = databaseId,
                            username = userName,
                            appid = MailProcessAppId,
                            signeddata = accessToken,
                            timestamp = timeStampStr,
                            lcid = localeId,
                            origintype = "SimPas",
                            entryrole = "",
                            formid = formId,
                            formtype = "",
                            pkid = "",
                            otherargs = otherargs
                        });
                        break;
                    case "V1":
                    default:
                        // 这里生成带启动服务的Url，以便后续可以运行业务插件
                        value = string.Format("|{0}|{1}|{2}|{3}|{4}|{5}|{6}||||{7}", databaseId, userName, MailProcessAppId, accessToken, timeStampStr, localeId, formId, otherargs);
                        break;

                }
                // The payload text is turned into bytes with the start-app encoding, converted to
                // Base64, and appended after serverUrl as the ud parameter.
                value = StartAppParameterUtils.GetUDArgsEncode().GetBytes(value).ToBase64();
                Url = string.Format(@"{0}/html5/index.aspx?ud={1}", serverUrl, value);
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", ex.Message, ex);
                Url = string.Empty;
            }
            return Url;
        }
        private string GetMailApprovalAppSecret(Context ctx)
        {
            // Reads only active rows; an empty result makes DoCreateApprovalUrl return an empty
            // link.
            string appSecret = DBUtils.ExecuteScalar<string>(ctx, @"SELECT FAPPSECRET FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID=@FAPPID AND FFORBIDSTATUS='A'", "",
                new SqlParam("@FAPPID", KDDbType.String, MailProcessAppId));
            if (!string.IsNullOrEmpty(appSecret))
            {
                // A 32-character value is used as stored. Any other length is Base64-decoded and
                // AES-decrypted, and the decrypted bytes are re-encoded as Base64 to form the
                // secret that is signed.
                if (appSecret.Length != 32)  // 未加密时为32字节，长度不同则为AES加密后的值
                {
                    // 需要解密
                    var aes = new AESEncryptor("SimplePassport");
                    appSecret = aes.Decrypt(Convert.FromBase64String(appSecret)).ToBase64();
                }
            }
            return appSecret;
        }
    }
}
