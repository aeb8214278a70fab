/*
 * Writes incoming trial records into T_BAS_TRIALINFO one form id at a time. A form with no row
 * gets a new row plus localized name text. For an existing form, UpdateTrial picks a status change
 * by comparing the incoming status and end date with the stored record read through
 * ITrialInfoService. End times and statuses are stored encrypted by Encrypt with the salt, and
 * Decrypt reverses it. Each record ends with a TrialUtils.SetCanBuyFeatureUnTrial call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Util;
using Kingdee.BOS.Security;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.Trial;
using Kingdee.BOS.Log;
using Kingdee.BOS.Contracts.Trial;

namespace Kingdee.BOS.App.Core.Trial
{
    public class TrialInfoWriter
    {
        /// <summary>
        /// Same salt value as TrialInfoService, whose reads decrypt the columns written here.
        /// </summary>
        private const string TrialSalt = "TRIAL_SALT_PLACEHOLDER";

        public void UpdateOrInsertTrialInfo(Context ctx, List<TrialInfo> trialInfoList)
        {
            // Each record is handled on its own with its own queries; trialInfoList must not be
            // null.
            foreach (TrialInfo trial in trialInfoList)
            {
                int cnt = 0;
                string querySql = "SELECT COUNT(*) AS CNT FROM T_BAS_TRIALINFO WHERE FFORMID=@FFORMID";
                List<SqlParam> queryParams = new List<SqlParam> { new SqlParam("@FFORMID", KDDbType.AnsiString, trial.FormId) };
                using (System.Data.IDataReader dataReader = DBUtils.ExecuteReader(ctx, querySql, queryParams))
                {
                    while (dataReader.Read())
                    {
                        // cnt stays 0 if the count cannot be parsed, which sends the record down
                        // the insert path.
                        int.TryParse(ObjectUtils.GetString(dataReader["CNT"]), out cnt);
                    }
                }

                if (cnt > 0)
                {
                    // On a cache miss, this load also marks overdue rows as 2 in the database, so
                    // an expired row is already seen as expired when UpdateTrial decides.
                    var ITrialInfoService = ServiceFactory.GetService<ITrialInfoService>(ctx);
                    TrialInfo currentTrialInfo = ITrialInfoService.GetTrialInfo(ctx, trial.FormId);//获取数据库的试用信息,用来做相应判断 在数据库中可能得到试用信息状态在三种情况:1：试用中2：已过期3：不可试用
                    UpdateTrial(ctx, trial, currentTrialInfo);
                }
                else
                {
                    InsertTrialInfo(ctx, trial);
                }//当前产品试用表加一条数据,再将其不可试用的功能试用状态标记：3

            }

        }

        /// <summary>
        /// Inserts the main row under a new sequence id and a language row for the caller's locale
        /// only; the start time stays empty until UpdateTrialStatus sets it on apply.
        /// </summary>
        private void InsertTrialInfo(Context ctx, TrialInfo trial)
        {
            string sql = @"INSERT INTO T_BAS_TRIALINFO (FID,FENDTIME,FSTARTTIME,FSTATUS,FFORMID,FNUMBER,FTOPCLASSID,FPTNUMBER) VALUES (@FID, @FENDTIME,@FSTARTTIME,@FSTATUS,@FFORMID,@FNUMBER,@FTOPCLASSID,@FPTNUMBER)";

            IDBService dbService = ServiceFactory.GetDBService(ctx);
            string trialId = dbService.GetSequenceString(1).First();

            string status = Encrypt("0", TrialSalt);   //未申请，默认值，待试用
            // Only Refuse or CanNotUse is copied from the incoming record; any other incoming
            // status, such as Apply, is stored as 0.
            if (trial.Status == ObjectUtils.GetString(TrialApplyStatus.Refuse) 
                || trial.Status == ObjectUtils.GetString(TrialApplyStatus.CanNotUse))
            {
                status = Encrypt(trial.Status, TrialSalt);    //试用被禁用器禁用(1、拒绝试用;2、试用不可用).
            }
            // Only the date is kept; the time of day in EndTime is dropped.
            string endTime = Encrypt(trial.EndTime.ToString("yyyy-MM-dd"), TrialSalt);

            List<SqlParam> parameters = new List<SqlParam>
						{
							new SqlParam("@FID",KDDbType.AnsiString,trialId),
							new SqlParam("@FENDTIME",KDDbType.AnsiString,endTime),
							new SqlParam("@FSTARTTIME",KDDbType.AnsiString,""),
							new SqlParam("@FSTATUS", KDDbType.AnsiString, status),
							new SqlParam("@FFORMID", KDDbType.AnsiString, ObjectUtils.GetString(trial.FormId)),
							new SqlParam("@FNUMBER", KDDbType.AnsiString, trial.Number),
							new SqlParam("@FTOPCLASSID", KDDbType.AnsiString, ObjectUtils.GetString(trial.TopClassId)),
							new SqlParam("@FPTNUMBER", KDDbType.AnsiString, ObjectUtils.GetString(trial.PtNumber))
						};
            DBUtils.Execute(ctx, sql, parameters);

            string sqlTrialLang = @"INSERT INTO T_BAS_TRIALINFO_L (FPKID,FID,FLOCALEID,FNAME,FDESCRIPTION) VALUES (@FPKID,@FID,@FLOCALEID,@FNAME,@FDESCRIPTION)";
            // The language row takes a second sequence id and links to the main row through
            // trialId.
            string trialLangId = dbService.GetSequenceString(1).First();
            List<SqlParam> parameters1 = new List<SqlParam>
						{
							new SqlParam("@FPKID",KDDbType.AnsiString,trialLangId),
							new SqlParam("@FID",KDDbType.AnsiString,trialId),
							new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID),
							new SqlParam("@FNAME", KDDbType.AnsiString, ObjectUtils.GetString(trial.Name)),
							new SqlParam("@FDESCRIPTION", KDDbType.AnsiString, ObjectUtils.GetString(trial.Description))
						};
            DBUtils.Execute(ctx, sqlTrialLang, parameters1);
            // Called with the incoming record, not with one read back from the table.
            TrialUtils.SetCanBuyFeatureUnTrial(ctx, trial);
        }

        /// <summary>
        /// The branches are tried in order, so an incoming Refuse or CanNotUse always wins.
        /// Example: a stored Expired record with an incoming end date next month and status UnApply
        /// takes the second branch and becomes Apply with the new end date. The same record with an
        /// end date already past falls to the last branch, where only its end date changes and it
        /// stays expired.
        /// </summary>
        private void UpdateTrial(Context ctx, TrialInfo trial, TrialInfo curentTrialInfo)
        {
            string endTime = Encrypt(trial.EndTime.ToString("yyyy-MM-dd"), TrialSalt);
            if (trial.Status == ObjectUtils.GetString(TrialApplyStatus.CanNotUse) 
                || trial.Status == ObjectUtils.GetString(TrialApplyStatus.Refuse))      //试用不可用(3) or 拒绝试用(5).
            {
                UpdateUnOrForbidTrial(ctx, trial, endTime);
            }
            else if (curentTrialInfo != null && curentTrialInfo.Status == ObjectUtils.GetString(TrialApplyStatus.Expired) 
                && trial.EndTime >= DateTime.Now)
            {
                UpdateOntrial(ctx, trial, endTime);//已过期且新的截止日期未到时,更新结束时间并将试用状态置为试用中
            }
            else if (curentTrialInfo != null
                && ((curentTrialInfo.Status == ObjectUtils.GetString(TrialApplyStatus.Refuse)
                || curentTrialInfo.Status == ObjectUtils.GetString(TrialApplyStatus.CanNotUse))
                && trial.Status == ObjectUtils.GetString(TrialApplyStatus.UnApply)))
            {
                UpdateOntrial(ctx, trial, endTime);
            }
            else
            {
                // Every other case keeps the stored status and only moves the end date.
                UpdateTrialEndTime(ctx, trial, endTime);
            }

            //设置单个功能的试用许可信息
            TrialUtils.SetCanBuyFeatureUnTrial(ctx, curentTrialInfo);
        }

        /// <summary>
        /// The WHERE on FFORMID changes every row with that form id and leaves the status
        /// untouched.
        /// </summary>
        private static void UpdateTrialEndTime(Context ctx, TrialInfo trial, string endTime)
        {
            string sql = @"UPDATE T_BAS_TRIALINFO SET FENDTIME=@FENDTIME WHERE FFORMID=@FFORMID";
            List<SqlParam> parameters = new List<SqlParam>
                        {
                            new SqlParam("@FENDTIME", KDDbType.AnsiString, endTime),
                            new SqlParam("@FFORMID", KDDbType.AnsiString, trial.FormId)
                        };
            DBUtils.Execute(ctx, sql, parameters);
        }

        /// <summary>
        /// Sets Apply whatever the incoming status is, together with the new end date.
        /// </summary>
        private void UpdateOntrial(Context ctx, TrialInfo trial, string endTime)
        {
            string status = Encrypt(ObjectUtils.GetString(TrialApplyStatus.Apply), TrialSalt);//设置为试用中
            string sql = @"UPDATE T_BAS_TRIALINFO SET FENDTIME=@FENDTIME,FSTATUS=@FSTATUS WHERE FFORMID=@FFORMID";
            List<SqlParam> parameters = new List<SqlParam>
						{
							new SqlParam("@FENDTIME", KDDbType.AnsiString, endTime),
							new SqlParam("@FSTATUS",KDDbType.AnsiString,status),
							new SqlParam("@FFORMID", KDDbType.AnsiString, trial.FormId)
						};
            DBUtils.Execute(ctx, sql, parameters);
        }

        private void UpdateUnOrForbidTrial(Context ctx, TrialInfo trial, string endTime)
        {
            //试用可用更新试用信息,试用不可用设置试用信息为 标记为禁止试用(3)
            string sql = @"UPDATE T_BAS_TRIALINFO SET FENDTIME=@FENDTIME,FSTATUS=@FSTATUS WHERE FFORMID=@FFORMID";
            List<SqlParam> parameters = new List<SqlParam>
						{
							new SqlParam("@FENDTIME", KDDbType.AnsiString, endTime),
							new SqlParam("@FSTATUS",KDDbType.AnsiString, Encrypt(trial.Status, TrialSalt)),  //存储状态值.
							new SqlParam("@FFORMID", KDDbType.AnsiString, trial.FormId)
						};
            DBUtils.Execute(ctx, sql, parameters);
        }
          /// <summary>
        /// 用加密密钥加密传入的字符串
        /// </summary>
        /// <param name="strToEncrypt">要加密的字符串</param>
        /// <param name="salt">salt值不要过长</param>
        /// <returns></returns>
        public string Encrypt(string strToEncrypt, string salt)
        {
            // Blank input is returned as it is, and so is any input whose encryption throws, after
            // the error is logged; a failure therefore yields the unencrypted text.
            string ret = strToEncrypt;
            try
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(strToEncrypt))
                {
                    // Encoding.Default depends on the machine's code page, so Decrypt must run
                    // with the same default encoding to get the same text back.
                    byte[] origVal = System.Text.Encoding.Default.GetBytes(strToEncrypt);
                    byte[] encVal = KDAesEncryptor.Encrypt(origVal, salt);
                    // Base64 turns the cipher bytes into ASCII text that fits the AnsiString
                    // parameters.
                    ret = encVal.ToBase64();
                }
            }
            catch (Exception ex)
            {
                string logmsg = string.Format("TrialInfo Encrypt Errror:{0}{1} datetime:{2}", ex.Message, System.Environment.NewLine,
                    strToEncrypt);
                Logger.Error("BAS", logmsg, ex);
            }

            return ret;
        }

        /// <summary>
        /// 用解密密钥解密传入的字符串
        /// </summary>
        /// <param name="strToDecrypt">解密字符串</param>
        /// <param name="salt">salt值不要过长</param>
        /// <returns></returns>
        public string Decrypt(string strToDecrypt, string salt)
        {
            // Starts empty, so blank input, a blank salt or a failure returns an empty string,
            // unlike Encrypt, which returns its input.
            string strDecrypted = string.Empty;
            try
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(strToDecrypt) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(salt))
                {
                    byte[] origVal = strToDecrypt.Base64ToBytes();
                    byte[] retValue = KDAesEncryptor.Decrypt(origVal, salt);
                    strDecrypted = System.Text.Encoding.Default.GetString(retValue);
                }
            }
            catch (Exception ex)
            {
                string logmsg = string.Format("TrialInfo Decrypt Errror:{0}{1} datetime:{2}", ex.Message, System.Environment.NewLine,
                    strToDecrypt);
                Logger.Error("BAS", logmsg, ex);
            }
            return strDecrypted;
        }
    }
}
