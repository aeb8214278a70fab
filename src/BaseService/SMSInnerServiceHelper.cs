/*
 * Reads, decrypts and reports SMS quota figures, and sends a low-balance reminder at most once per
 * cache key. Usage counts are read and written through the ISMSService resolved from the context.
 * Stored quota values are read from T_BAS_INTERPOSEMESINFO, AES-decrypted with a password built
 * from row fields, the tenant id and a fixed suffix, then parsed as integers. SendCntRemindMsg
 * wraps its reminder logic in a closure and hands it to ExecOneFuncByCache. That helper runs the
 * closure only while no cache entry exists for the database-plus-tenant key, and writes the entry
 * once the closure returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Security;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.VerificationHelper;

namespace Kingdee.BOS.App.Core.BaseService
{
    public static class SMSInnerServiceHelper
    {
        /// <summary>
        /// 获取当前用量
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static int InnerGetSMSCount(Context ctx)
        {
            // The service is resolved from the context on every call, and its count is returned
            // unchanged.
            ISMSService baseServicecloud = ServiceFactory.GetService<ISMSService>(ctx);
            return baseServicecloud.GetSMSCount(ctx);
        }

        /// <summary>
        /// 设置短信用量
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="smsaddcount"></param>
        /// <returns></returns>
        public static bool InnerSetSMSCount(Context ctx,int smsaddcount)
        {
            ISMSService baseServicecloud = ServiceFactory.GetService<ISMSService>(ctx);
            // Passes the added amount straight through and returns the service's success flag.
            return baseServicecloud.SetSMSCount(ctx, smsaddcount);
        }

        /// <summary>
        /// 当前短信余额
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        internal static int GetInitValue(Context ctx, string tenantId)
        {
            try
            {
                // A null or empty tenant id falls back to a fixed id, which then also becomes part
                // of the decryption password.
                if (String.IsNullOrEmpty(tenantId))
                {
                    tenantId = "89757";
                }
                string inivalue = string.Empty;
                string fupdatetime = string.Empty;
                string fencryfactor = string.Empty;
                string sql = @"SELECT A.FINITVALUE, A.FID,A.FSMSCODE,A.FUPDATETIME, A.FENCRYFACTOR FROM T_BAS_INTERPOSEMESINFO A WHERE A.FTENANTID=@FTENANTID ";
                using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FTENANTID", KDDbType.String, tenantId)))
                {
                    // If several rows match, each overwrites the previous values, so the last row
                    // read wins; if none match, inivalue stays empty and 0 is returned.
                    while (dataReader.Read())
                    {
                        inivalue = dataReader["FINITVALUE"] == DBNull.Value ? string.Empty : DBReaderUtils.GetString(dataReader, "FINITVALUE");
                        // The update time is formatted to whole seconds, e.g. 2020-01-02 03:04:05,
                        // because this exact text goes into the password.
                        fupdatetime = dataReader["FUPDATETIME"] == DBNull.Value ? string.Empty : DBReaderUtils.GetDateTime(dataReader, "FUPDATETIME").ToString("yyyy-MM-dd HH:mm:ss");
                        fencryfactor = dataReader["FENCRYFACTOR"] == DBNull.Value ? string.Empty : DBReaderUtils.GetString(dataReader, "FENCRYFACTOR");
                    }
                }

                if (String.IsNullOrEmpty(inivalue)) return 0;

                // Uses the default password suffix, unlike GetMaxSmsCntByTenantId.
                int smsCnt = EncryptSmsCnt(inivalue, fupdatetime, fencryfactor, tenantId);

                return smsCnt;
            }
            catch (Exception ex)
            {
                // Any database or decryption failure is logged with the tenant id and reported as
                // zero.
                Logger.Error("BAS", "SMSInnerServiceHelper.GetInitValue tenantid" + tenantId, ex);
                return 0;
            }
        }

        /// <summary>
        /// 解密短信数量
        /// </summary>
        /// <param name="encryptDt"></param>
        /// <param name="updatetime"></param>
        /// <param name="encryptFac"></param>
        /// <returns></returns>
        internal static int EncryptSmsCnt(string encryptDt, string updatetime, string fencryfactor, string tenantId, string encryptFac = "K/3CloudMC")
        {
            try
            {
                // The password is factor, update time, suffix and tenant id joined in that order;
                // e.g. factor "ab", time "2020-01-02 03:04:05", the default suffix and tenant "1"
                // give "ab2020-01-02 03:04:05K/3CloudMC1".
                string passwd = string.Format("{0}{1}{2}{3}", fencryfactor, updatetime, encryptFac, tenantId);
                // The stored value is Base64 text, and the decrypted bytes are read as UTF-8 text
                // that must hold a plain integer.
                string fsms = Encoding.UTF8.GetString(KDAesEncryptor.Decrypt(Convert.FromBase64String(encryptDt), passwd));
                return int.Parse(fsms);
            }
            catch (Exception)
            {
                // Bad Base64, a wrong password or non-numeric text all yield 0, so callers cannot
                // tell a failure from a real zero.
                return 0;
            }
        }

        /// <summary>
        /// 获取控制台的短信用量,取出所有的tenantId,再根据tennantId查询短信条数取最大的一个
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="tennantId"></param>
        /// <returns></returns>
        internal static int GetMaxSmsCntByTenantId(Context ctx, string tennantId)
        {
            // Same fixed tenant id fallback as GetInitValue, and it also feeds the password.
            if (String.IsNullOrEmpty(tennantId))
            {
                tennantId = "89757";
            }
            int maxSmsCntLimit = 0;
            try
            {
                // Joins T_BAS_INFORMATIONFACTOR on FID, so the encryption factor comes from that
                // table rather than from the message-info row.
                string sqlStr = string.Format(@"SELECT A.FID,A.FSMSCODE,A.FUPDATETIME,B.FENCRYFACTOR, A.FINITVALUE FROM {0} A INNER JOIN {1} B ON  A.FID=B.FID WHERE A.FTENANTID=@FTENANTID ", "T_BAS_INTERPOSEMESINFO","T_BAS_INFORMATIONFACTOR");
                DynamicObjectCollection dynamicCollection = DBUtils.ExecuteDynamicObject(ctx, sqlStr,null, null,CommandType.Text, new SqlParam("@FTENANTID", DbType.String, tennantId));
                // No matching rows means a limit of 0.
                if (dynamicCollection == null || dynamicCollection.Count == 0) return maxSmsCntLimit;

                foreach (DynamicObject dynamicInfo in dynamicCollection)
                {
                    string inivalue = ObjectUtils.GetString(dynamicInfo["FINITVALUE"]);
                    // Only rows whose FINITVALUE is empty or a single space are evaluated; any
                    // other value skips the row.
                    if (!string.IsNullOrEmpty(inivalue)&& inivalue!=" ") continue;//免提示用量的短信数据跳过
                    string fsmscode = ObjectUtils.GetString(dynamicInfo["FSMSCODE"]);
                    // Parses the stored time and reformats it to the same whole-second text used
                    // in the password; an unparseable value throws and ends the loop through the
                    // catch.
                    string fupdatetime = DateTime.Parse(ObjectUtils.GetString(dynamicInfo["FUPDATETIME"])).ToString("yyyy-MM-dd HH:mm:ss");
                    string fencryfactor = ObjectUtils.GetString(dynamicInfo["FENCRYFACTOR"]);
                    // Decrypts FSMSCODE rather than FINITVALUE, using a different suffix; a failed
                    // row gives 0 and so never raises the maximum.
                    int smsCnt = EncryptSmsCnt(fsmscode, fupdatetime, fencryfactor, tennantId,"K/3CloudBC");
                    // Keeps the largest value, e.g. rows decrypting to 100, 0 and 250 give 250.
                    if (smsCnt > maxSmsCntLimit)
                    {
                        maxSmsCntLimit = smsCnt;
                    }
                }              
            }
            catch (Exception ex)
            {
                // After a failure, the largest value found so far is still returned.
                Logger.Error("BAS", "SMSInnerServiceHelper.GetMaxSmsCntByTenantId  "+tennantId, ex);
            }
            return maxSmsCntLimit;
        }

        /// <summary>
        /// 发送短信剩余提醒
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="curSendSmsCnt">即将发送的短信数</param>
        public static void SendCntRemindMsg(Context ctx, int curSendSmsCnt)
        {
            string area = "BAS";
            string region = "SendCntRemindMsg";
            // The key joins the database id and tenant id, so each tenant in each database is
            // tracked separately in the cache.
            string key = ctx.DBId + ctx.TenantId;
            Func<bool> func = () =>
            {
                var licInfoRes = ServiceFactory.GetLicenseService("").GetLicenseType(ctx);
                if (!licInfoRes.Successful)
                {
                    Logger.Error("BAS", licInfoRes.Message+"  SendCntRemindMsg", null);
                    // Returning false writes no cache entry, so the next call checks the license
                    // again.
                    return false;
                }
                if (licInfoRes.Result.LicenseType == Licence.LicenseType.VisibleEnterpriseTrial || licInfoRes.Result.LicenseType == Licence.LicenseType.VisibleECTrial)
                {
                    //非正式用户，直接返回
                    Logger.Info("BAS", "SendCntRemindMsg not GenuineLicense");
                    // Trial licenses return true, which records them as handled in the cache.
                    return true;
                }
                ISystemParameterService systemService = ServiceFactory.GetService<ISystemParameterService>(ctx);
                var extendParams = systemService.Load(ctx, 0, 0, "BOS_SMSCntRemindConfig", 0, true);
                // A missing configuration returns false, so a later call retries.
                if (extendParams == null)
                {
                    return false;
                }

                bool IsStart = ObjectUtils.Object2Bool(extendParams["CkIsStart"]);
                //判断是否开启短信余量提醒
                if (!IsStart)
                {
                    Logger.Info("BAS", "SendCntRemindMsg sms remind not start");
                    // While the reminder is switched off, false is returned and nothing is cached,
                    // so switching it on later still lets a reminder go out.
                    return false;
                }
                //提醒用量
                int smsCntLimit = ObjectUtils.Object2Int(extendParams["SmsSendedCnt"]);
                long maxSmsCnt = UserAmountVerifier.GetSMSLicenseNumber(ctx);// 通过从授权信息里获取短信数量
                int currentSmsCnt = ServiceFactory.GetService<ISMSService>(ctx).GetSMSCount(ctx);
                //授权短信数量-已发短信数量-即将发送的短信数量
                long remainderCnt = maxSmsCnt - currentSmsCnt - curSendSmsCnt;
                // Remainder is licensed minus used minus about-to-send; e.g. 1000 - 850 - 20 =
                // 130, which skips the message for a limit of 100 but sends it for a limit of 200.
                if (remainderCnt > smsCntLimit)
                {
                    Logger.Info("BAS", "SendCntRemindMsg remainderCnt > smsCntLimit");
                    return true;
                }
                DynamicObjectCollection dynamicColl = extendParams["MsgReceivers"] as DynamicObjectCollection;
                // Each configured receiver row contributes its MsgReceiverId_Id as a user id.
                long[] usrIds = dynamicColl.Select(t => ObjectUtils.Object2Int64(t["MsgReceiverId_Id"])).ToArray();
                string msgContent = ResManager.LoadKDString("您的金蝶云星空系统短信套餐剩余可用数量为{0}条，为避免影响业务，请及时加购。感谢支持！如需取消提醒，请到【短信服务配置】进行设置。", "0151515155404000022513", SubSystemType.BOS);
                // The remaining count fills the {0} placeholder of the localized text.
                msgContent = string.Format(msgContent, remainderCnt);
                var msgServiceObj = new Kingdee.BOS.MessageCenter.Model.SimpleTextMessageSendInfo();
                msgServiceObj.Content = msgContent;
                msgServiceObj.Title = ResManager.LoadKDString("短信剩余数量提醒", "0151515155404000022514", SubSystemType.BOS);
                msgServiceObj.MsgType = 4;
                msgServiceObj.Level = 3;
                List<int> channels = new List<int> { 1 };
                msgServiceObj.ReceiverIds = usrIds;
                msgServiceObj.Channels = channels.ToArray();
                msgServiceObj.SenderId = Kingdee.BOS.Core.FormConst.AdministratorID;
                //系统消息-系统维护消息
                msgServiceObj.SourceNumber = "SYS_XXLY07";
                // Sending is asynchronous, and only the returned success flag decides whether the
                // cache entry is written.
                ResultInfo<int> rst = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetMessageSendService(ctx).AsyncSendSimpleTextMessage(ctx, msgServiceObj);              
                return rst.Successful;//成功发送短信提醒之后，再设置为true
            };

            // The result of the guarded run is discarded.
            ExecOneFuncByCache(key, func, area, region);
        }


        /// <summary>
        /// 使用缓存设置避免机制重复执行一个function。
        /// </summary>
        /// <param name="key">如果存储KEY已经存在则不执行</param>
        /// <param name="func">本次执行的方法</param>
        /// <returns>返回设置是否成功</returns>
        public static bool ExecOneFuncByCache(string key, Func<bool> func, string area = "BAS", string region = "")
        {
            try
            {
                // Any non-empty cached string means the function already succeeded for this key,
                // so it is skipped and false is returned.
                var exist = CacheUtil.GetCache(area, region, key) as string;
                if (!string.IsNullOrEmpty(exist))
                {
                    return false;
                }

                //执行func成功之后才设置Cahce
                bool ret = func.Invoke();
                // Only a true result writes the cache, storing the key itself as the value; a
                // false result or an exception leaves it unset, so a later call runs the function
                // again.
                if (ret)
                {
                    //设置cache记录，已经集体执行了(覆盖也可以.)
                    CacheUtil.SetCache(area, region, key, key);
                }
                return ret;
            }
            catch (Exception ex)
            {
                // Exceptions from the cache or from the function are logged with the region and
                // reported as false.
                Logger.Error("BAS", "ExecOneFuncByCache" + region, ex);
                return false;
            }
        }

    }
}
