/*
 * Loads per-form trial records from T_BAS_TRIALINFO, joined to its localized text for the caller's
 * locale, and decrypts the stored start time, end time and status. It caches the resulting list
 * under the database id and the locale LCID. GetTrialInfo and GetCustTrial read through that
 * cache; on a miss, GetAllUsefulTrialInfo rebuilds it and, while loading, marks overdue records as
 * status 2 in one batch of updates. UpdateTrialStatus writes a new encrypted status and start date
 * for every row sharing the form's number, then drops the cache so the next read reloads it.
 * GetAllTrialFormId keeps its own cache entry keyed by number, and SendTrialExpMessage tells the
 * current user how many trial days are left.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Log;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;
using Kingdee.BOS.VerificationHelper.Verifiers;
using Kingdee.BOS.Resource;
using Kingdee.BOS.BusinessEntity.Trial;
using Kingdee.BOS.Contracts.Trial;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.MessageCenter.Contracts;
using Kingdee.BOS.BusinessEntity;

namespace Kingdee.BOS.App.Core.Trial
{
    public class TrialInfoService : ITrialInfoService
    {
        /// <summary>
        /// Salt passed to every TrialUtils.Encrypt and Decrypt call in this class; TrialInfoWriter,
        /// which writes the rows read here, declares the same value.
        /// </summary>
        private const string TrialSalt = "TRIAL_SALT_PLACEHOLDER";

        public TrialInfo GetTrialInfo(Context ctx, string formid)
        {
            // The key ends in the locale id, so each UI language has its own cached list; a miss
            // goes through GetAllUsefulTrialInfo, which checks the cache again and then loads with
            // overdue updating enabled.
            object cachedTrialInfo = CacheUtil.GetCache(ctx.DBId, "TrialInfo", "TrialInfoCache" + ctx.UserLocale.LCID);
            List<TrialInfo> trialInfoList;
            if (cachedTrialInfo == null)
            {
                trialInfoList = GetAllUsefulTrialInfo(ctx, true);
            }
            else
            {
                trialInfoList = cachedTrialInfo as List<TrialInfo>;
            }
            TrialInfo trialInfo = new TrialInfo();
            if (trialInfoList != null)
            {
                // FirstOrDefault yields null when no record has this exact, case-sensitive FormId,
                // and that null replaces the empty TrialInfo created above; the empty object is
                // returned only when the list itself is null.
                trialInfo = trialInfoList.FirstOrDefault(x => x.FormId == formid);
            }
            return trialInfo;
        }

        /// <summary>
        /// Returns the cached list unchanged when present, so isUpdateOverdue only takes effect on
        /// a cache miss. Otherwise it reads every trial row, builds one TrialInfo per row, queues
        /// status updates for overdue rows and drops the two forms covered by the high-value
        /// license when that license is held. It runs the queued updates after the reader is closed
        /// and then stores the list in the cache.
        /// </summary>
        public List<TrialInfo> GetAllUsefulTrialInfo(Context ctx, bool isUpdateOverdue)
        {
            object cachedTrialInfo = CacheUtil.GetCache(ctx.DBId, "TrialInfo", "TrialInfoCache" + ctx.UserLocale.LCID);
            if (cachedTrialInfo != null)
            {
                return cachedTrialInfo as List<TrialInfo>;
            }
            List<TrialInfo> trialInfoList = new List<TrialInfo>();
            List<string> sqlList = new List<string>();

            // The LEFT JOIN keeps rows that have no localized text for this locale; for those
            // rows, Name and Description come from null columns.
            string sqlText = @"SELECT T0.FID, T0.FSTARTTIME, T0.FENDTIME, T0.FSTATUS,T0.FFORMID,T0.FNUMBER,T0.FPTNUMBER,T0.FTOPCLASSID,T0.FAPPLYUSER,T1.FDESCRIPTION,T1.FNAME FROM T_BAS_TRIALINFO T0
LEFT JOIN T_BAS_TRIALINFO_L T1 ON T0.FID=T1.FID AND T1.FLOCALEID=@FLOCALEID";
            List<SqlParam> parameters = new List<SqlParam> {new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
            //对高价值功能进行试用影响判断,高价值功能不属于具备授权用户可以试用的功能
            List<string> bwRuleFeatures = new List<string> { "BWFeatureRule" };
            // CheckFeatures answers per requested feature; an empty result leaves isHaveBWLicense
            // false, so the two forms checked further down are listed like any other.
            Dictionary<string, bool> bwCheckResult = FeatureVerifier.CheckFeatures(ctx, bwRuleFeatures);
            bool isHaveBWLicense = false;   //高价值功能的许可,默认为false.
            if (bwCheckResult.Count > 0)
            {
                isHaveBWLicense = bwCheckResult["BWFeatureRule"];
            }
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sqlText, parameters))
            {
                while (dataReader.Read())
                {
                    TrialInfo trialInfo = new TrialInfo();

                    // Times and status are stored encrypted; despite their names, these variables
                    // hold the decrypted text that DateTime.TryParse reads below.
                    string startTimeEncrypted = TrialUtils.Decrypt(ObjectUtils.GetString(dataReader["FSTARTTIME"]), TrialSalt);
                    string endTimeEncrypted = TrialUtils.Decrypt(ObjectUtils.GetString(dataReader["FENDTIME"]), TrialSalt);

                    int fApplyUser = 0;
                    // An FAPPLYUSER value that is null or not an integer leaves ApplyUser at 0.
                    int.TryParse(ObjectUtils.GetString(dataReader["FAPPLYUSER"]), out fApplyUser);

                    DateTime startTime;
                    // A value that does not parse leaves StartTime or EndTime as new TrialInfo set
                    // them; TrialInfoWriter inserts rows with an empty start time, which stays
                    // empty until UpdateTrialStatus writes a date.
                    if (DateTime.TryParse(startTimeEncrypted, out startTime))
                        trialInfo.StartTime = startTime;

                    DateTime endTime;
                    if (DateTime.TryParse(endTimeEncrypted, out endTime))
                        trialInfo.EndTime = endTime;

                    trialInfo.FID = ObjectUtils.GetString(dataReader["FID"]);
                    trialInfo.Status = TrialUtils.Decrypt(ObjectUtils.GetString(dataReader["FSTATUS"]), TrialSalt);
                    // A blank decrypted status is treated as 0, which the overdue check below
                    // handles the same way as 1.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(trialInfo.Status))
                    {
                        trialInfo.Status = "0";
                    }
                    trialInfo.Description = ObjectUtils.GetString(dataReader["FDESCRIPTION"]);
                    trialInfo.FormId = ObjectUtils.GetString(dataReader["FFORMID"]);
                    trialInfo.Number = ObjectUtils.GetString(dataReader["FNUMBER"]);
                    trialInfo.Name = ObjectUtils.GetString(dataReader["FNAME"]);
                    trialInfo.PtNumber = ObjectUtils.GetString(dataReader["FPTNUMBER"]);
                    trialInfo.TopClassId = ObjectUtils.GetString(dataReader["FTOPCLASSID"]);
                    trialInfo.ApplyUser = fApplyUser;
                    // Only statuses 0 and 1 move to 2, and only once the local time reaches
                    // EndTime. End times are stored as dates only, so they parse to 00:00, and a
                    // record turns overdue from the midnight that starts its end day.
                    if (isUpdateOverdue && DateTime.Now >= trialInfo.EndTime)
                    {
                        if (trialInfo.Status == "0" || trialInfo.Status == "1")
                        {
                            // The in-memory record changes too, so the returned and cached list
                            // already show 2 before the batch runs.
                            trialInfo.Status = "2";
                            string statusToEncrypted = TrialUtils.Encrypt(trialInfo.Status, TrialSalt);
                            // Queued rather than executed so all updates run in one batch after
                            // the reader closes; single quotes are doubled so the encrypted value
                            // and the FID stay inside their SQL string literals.
                            sqlList.Add(string.Format("UPDATE T_BAS_TRIALINFO SET FSTATUS='{0}' WHERE FID='{1}' ; ",
                                ObjectUtils.GetString(statusToEncrypted).Replace("'", "''"),
                                ObjectUtils.GetString(trialInfo.FID).Replace("'", "''")));
                        }
                    }
                    //“集团合并报表功能”和“商旅计划管理”功能 有单独的高价值功能许可,当有高价值功能许可时不显示试用信息.
                    if (StringUtils.EqualsIgnoreCase(trialInfo.FormId, "BAS_Regulation")
                        || StringUtils.EqualsIgnoreCase(trialInfo.FormId, "BAS_RTWARNSOLUTION") )
                    {
                        // These two forms are skipped after their overdue update was already
                        // queued, so a held license removes them from the list and the cache, but
                        // their stored status is still advanced.
                        if(isHaveBWLicense)
                        {
                            Logger.Info("BAS", "IsHaveBWSystemLic");
                            continue;
                        }
                    }
                    //设置单个功能的试用许可信息
                    TrialUtils.SetCanBuyFeatureUnTrial(ctx, trialInfo);

                    trialInfoList.Add(trialInfo);
                }
            }

            // sqlList is filled only when isUpdateOverdue is true, so this batch runs at most once
            // per load, after the reader is disposed.
            if (isUpdateOverdue && sqlList.Count > 0)
            {
                DBService dbService = new DBService();
                dbService.ExecuteBatch(ctx, sqlList);
            }

            // The list is cached even when it is empty, so an empty table is not queried again
            // until the entry is cleared, for example by UpdateTrialStatus.
            CacheUtil.ClearCache(ctx.DBId, "TrialInfo", "TrialInfoCache" + ctx.UserLocale.LCID);
            CacheUtil.SetCache(ctx.DBId, "TrialInfo", "TrialInfoCache" + ctx.UserLocale.LCID, trialInfoList);
            return trialInfoList;
        }

        /// <summary>
        /// True for exactly the strings 0, 1 and 2; null or any other value, such as 3, gives
        /// false.
        /// </summary>
        private bool IsUsefulStatusIn(string status)
        {
            return (
                    status == "0" || status == "1" || status == "2"
                   );
        }

        /// <summary>
        /// Looks up the number of the form's row, then writes the encrypted status, and today's
        /// encrypted date as the start time, to every row with that number, so forms sharing a
        /// number change together.
        /// </summary>
        public void UpdateTrialStatus(Context ctx, string formid, string status)
        {
            string statusEncrypted = TrialUtils.Encrypt(status, TrialSalt);
            // Date only, in yyyy-MM-dd, the same format the writer uses for end times and one that
            // DateTime.TryParse in GetAllUsefulTrialInfo can read.
            string currentTime = DateTime.Now.ToString("yyyy-MM-dd");
            currentTime = TrialUtils.Encrypt(currentTime, TrialSalt);

            string number = string.Empty;
            string selectSql = @"SELECT FNUMBER FROM T_BAS_TRIALINFO WHERE FFORMID=@FFORMID";
            List<SqlParam> selectParams = new List<SqlParam> { new SqlParam("@FFORMID", KDDbType.AnsiString, formid) };
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, selectSql, selectParams))
            {
                // If several rows share the form id, the last number read wins; with no row,
                // number stays empty and the update below is keyed on that empty value.
                while (dataReader.Read())
                {
                    number = ObjectUtils.GetString(dataReader["FNUMBER"]);
                }
            }

            string updateSql = @"UPDATE T_BAS_TRIALINFO SET FSTATUS=@FSTATUS,FSTARTTIME=@FSTARTTIME WHERE FNUMBER=@FNUMBER";
            List<SqlParam> updateParams = new List<SqlParam> { new SqlParam("@FSTATUS", KDDbType.AnsiString, statusEncrypted), new SqlParam("@FSTARTTIME", KDDbType.AnsiString, currentTime), new SqlParam("@FNUMBER", KDDbType.AnsiString, number) };
            // Status 1 also stores the caller's user id as the applying user, cast to int for the
            // Int32 parameter.
            if (status == "1")//update TrialApplyUser after another user click apply
            {
                updateSql = @"UPDATE T_BAS_TRIALINFO SET FSTATUS=@FSTATUS,FSTARTTIME=@FSTARTTIME,FAPPLYUSER=@FAPPLYUSER WHERE FNUMBER=@FNUMBER";
                updateParams.Clear();
                updateParams = new List<SqlParam> {
                    new SqlParam("@FSTATUS", KDDbType.AnsiString, statusEncrypted),
                    new SqlParam("@FSTARTTIME", KDDbType.AnsiString, currentTime),
                    new SqlParam("@FAPPLYUSER", KDDbType.Int32, (int)ctx.UserId),
                    new SqlParam("@FNUMBER", KDDbType.AnsiString, number)
                };
            }
            DBUtils.Execute(ctx, updateSql, updateParams);

            // Only the cache entry for the caller's locale is dropped; the number-keyed form id
            // lists cached by GetAllTrialFormId stay as they are.
            CacheUtil.ClearCache(ctx.DBId, "TrialInfo", "TrialInfoCache" + ctx.UserLocale.LCID);
        }

        /// <summary>
        /// Returns the form ids that share a trial number and caches the list under the number
        /// itself in the TrialInfo region; an empty result is cached too, so an unknown number is
        /// not queried again.
        /// </summary>
        public List<string> GetAllTrialFormId(Context ctx, string number)
        {
            object cachedTrialFormId = CacheUtil.GetCache(ctx.DBId, "TrialInfo", number);
            List<string> trialFormId = new List<string>();
            if (cachedTrialFormId != null)
            {
                trialFormId = cachedTrialFormId as List<string>;
                return trialFormId;
            }

            string querySql = "SELECT FFORMID FROM T_BAS_TRIALINFO WHERE FNUMBER=@FNUMBER";
            List<SqlParam> queryParams = new List<SqlParam> { new SqlParam("@FNUMBER", KDDbType.AnsiString, number) };
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, querySql, queryParams))
            {
                while (dataReader.Read())
                {
                    string formId = ObjectUtils.GetString(dataReader["FFORMID"]);
                    trialFormId.Add(formId);
                }
            }

            CacheUtil.ClearCache(ctx.DBId, "TrialInfo", number);
            CacheUtil.SetCache(ctx.DBId, "TrialInfo", number, trialFormId);
            return trialFormId;
        }

        /// <summary>
        /// Builds the customer-facing view of one form's trial from GetTrialInfo plus the product
        /// instance id and customer name; the start time keeps hours to seconds while the end time
        /// is date only.
        /// </summary>
        public CustTrial GetCustTrial(Context ctx, string formid)
        {
            CustTrial custTrial = new CustTrial();
            var productModel = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
            // Without a product model the instance id is an empty string rather than null.
            string prodInstId = productModel == null ? "" : productModel.GetProductInstanceID(ctx.UserName);
            string custName = Kingdee.BOS.Contracts.ServiceFactory.GetDataCenterService(ctx).GetProductCustomName(ctx);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(custName))
                custName = ctx.DataCenterName;

            TrialInfo trialInfo = GetTrialInfo(ctx, formid);
            custTrial.Number = trialInfo.Number;
            custTrial.Name = trialInfo.Name;
            custTrial.StartTime = trialInfo.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
            custTrial.EndTime = trialInfo.EndTime.ToString("yyyy-MM-dd");
            custTrial.Description = trialInfo.Description;
            custTrial.FormId = trialInfo.FormId;
            custTrial.PtNumber = trialInfo.PtNumber;
            custTrial.TopClassId = ObjectUtils.GetString(trialInfo.TopClassId);
            custTrial.Status = trialInfo.Status;
            custTrial.CustName = custName;
            custTrial.ProdInstCode = ObjectUtils.GetString(prodInstId);
            return custTrial;
        }

          /// <summary>
        /// 发送试用到期提醒消息
        /// </summary>
        /// <returns></returns>
        public ResultInfo SendTrialExpMessage(Context ctx, TrialInfo trialInfo)
        {
            ResultInfo result = new ResultInfo { Successful = false };
           ISHRMessageService msgService = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetService<ISHRMessageService>(ctx);
            // Returns Successful false without sending anything unless the message service reports
            // this as today's first login, which limits the notice to that login.
            if (!msgService.IsTodayFirstTimeLogin(ctx, DateTime.Now.Date))
                return result;

            IMessageSendService messageService = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetMessageSendService(ctx);

            // Counts whole days between the end date and today, both at midnight: an end date on
            // the 10th with today the 7th gives 3, and an end date already past gives a negative
            // count.
            int days = (int)(trialInfo.EndTime.Date - DateTime.Now.Date).Days;
            string content = string.Format(ResManager.LoadKDString("当前版本“{0}”为限时试用功能，试用截止时间为：{1}，距离试用截止仅剩{2}天，欢迎您订购并继续使用！", "0151515155404000021607", SubSystemType.ADMIN), trialInfo.Name, trialInfo.EndTime, days);
            SimpleTextMessageSendInfo sendInfo = new SimpleTextMessageSendInfo();
            sendInfo.Level = 3;
            sendInfo.MsgType = 1;
            // Sent only to the current user, and the same text serves as both title and content.
            sendInfo.ReceiverIds = new long[] { ctx.UserId };
            sendInfo.MessageChannel = 1;
            sendInfo.Channels = new[] { 1 };
            sendInfo.Title = content;
            sendInfo.Content = content;
            sendInfo.SourceNumber = "SYS_XXLY08";
            MessageSendResultInfo mesResult = messageService.SendSimpleTextMessage(ctx, sendInfo);
            result.Successful = mesResult.IsSuccessed;
            return result;
        }
    }
}
