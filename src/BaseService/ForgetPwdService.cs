/*
 * Stores and reads password-recovery requests, all keyed by a GUID string. T_BAS_FORGETPWDUSER
 * holds the user's identity, contact details and per-channel verification flags.
 * T_BAS_FORGETPWDTOKEN holds issued codes with their start and end times and a status value.
 * T_BAS_FORGETPWDSTATISTIC receives one log row per call. The shared GUID links a user row to its
 * token rows, and across the methods "0" selects the phone channel and "1" the mail channel. Every
 * statement binds its values as SqlParam parameters, and each insert takes its key from a
 * one-value sequence for that table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using System.Data;

namespace Kingdee.BOS.App.Core.BaseService
{
    public class ForgetPwdService : IForgetPwdService
    {
        public void SaveForgetPwdUser(Context ctx, BusinessEntity.ForgetPassword.ForgetPwdUserInfo fuser)
        {
            DBService dbService = new DBService();
            // Reserves one id from the table's sequence; FirstOrDefault takes that single value
            // and would give 0 if the returned array were empty.
            int[] ids = dbService.GetSequenceInt32(ctx, "T_BAS_FORGETPWDUSER", 1);
            List<SqlParam> ps = new List<SqlParam>{
                new SqlParam("@FID", KDDbType.Int32, ids.FirstOrDefault()),
                new SqlParam("@FGUID", KDDbType.AnsiString, fuser.Guid),
                new SqlParam("@FDBID", KDDbType.AnsiString, fuser.Dbid),
                new SqlParam("@FUSERID", KDDbType.Int32, fuser.UserID),
                new SqlParam("@FNAME", KDDbType.String, fuser.UserName),
                new SqlParam("@FPHONE", KDDbType.String, fuser.PhoneNumber),
                new SqlParam("@FMAIL", KDDbType.String, fuser.MailAddress)
            };

            string sql = "insert into T_BAS_FORGETPWDUSER(FID, FGUID, FDBID, FUSERID, FNAME, FPHONE, FMAIL) values(@FID, @FGUID, @FDBID, @FUSERID, @FNAME, @FPHONE, @FMAIL)";
            dbService.Execute(ctx, sql, ps);
        }

        public BusinessEntity.ForgetPassword.ForgetPwdUserInfo GetFuserByGuid(Context ctx, string guid)
        {
            // When no row matches the GUID, this returns a new, unfilled object rather than null.
            // If several rows share the GUID, the loop overwrites the fields each time, so the
            // last row read wins.
            BusinessEntity.ForgetPassword.ForgetPwdUserInfo forgetUser = new BusinessEntity.ForgetPassword.ForgetPwdUserInfo();
            SqlParam p = new SqlParam("@FGUID", KDDbType.AnsiString, guid);
            string sql = "select FDBID,FUSERID,FNAME,FPHONE,FMAIL from T_BAS_FORGETPWDUSER where FGUID=@FGUID";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, p))
            {
                while (reader.Read())
                {
                    forgetUser.Dbid = DBReaderUtils.GetString(reader, "FDBID");
                    forgetUser.Guid = guid;
                    // FUSERID is read as text and then parsed, so a value that is not an integer
                    // string makes Int32.Parse throw.
                    forgetUser.UserID = Int32.Parse(DBReaderUtils.GetString(reader, "FUSERID"));
                    forgetUser.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    forgetUser.PhoneNumber = DBReaderUtils.GetString(reader, "FPHONE");
                    forgetUser.MailAddress = DBReaderUtils.GetString(reader, "FMAIL");
                }
            }

            return forgetUser;
        }

        public bool UpdateCheckedPhoneOrMail(Context ctx, string guid, string phoneOrMail)
        {
            string sql = "";
            // Only the exact string "0" selects the phone flag; any other value, including null,
            // updates the mail flag.
            if (phoneOrMail == "0")
            { 
                sql="update T_BAS_FORGETPWDUSER set FISRIGHTPHONE='1' where FGUID=@FGUID";
            }
            else
            {   
                 sql="update T_BAS_FORGETPWDUSER set FISRIGHTMAIL='1' where FGUID=@FGUID";
            }
            
            SqlParam p = new SqlParam("@FGUID", KDDbType.AnsiString, guid);
            int debug = DBUtils.Execute(ctx, sql, p);
            // True when at least one row with this GUID was updated. False means no request row
            // exists for it.
            if (debug > 0)
            {
                return true;
            }
            else
            { 
                return false;
            }
        }

        /// <summary>
        /// 开始时间-当天时间
        /// </summary>
        public int GetSendPhoneCodeTimes(Context ctx, string phone, DateTime time)
        {
            int count=0;

            // Counts codes sent to this phone whose start time falls in the half-open window
            // [time, time + 1 day). For example, time at 14:00 counts starts from 14:00 until just
            // before 14:00 the next day, while passing midnight gives one calendar day.
            string sql = "select count(*) as FCOUNT from T_BAS_FORGETPWDTOKEN where FPHONE=@FPHONE and FSTARTTIME >= @FSTARTTIME and FSTARTTIME < @FSTOPTIME";
            List<SqlParam> ps = new List<SqlParam>{
                new SqlParam("@FPHONE", KDDbType.String, phone),
                new SqlParam("@FSTARTTIME", KDDbType.DateTime, time),
                new SqlParam("@FSTOPTIME", KDDbType.DateTime, time.AddDays(1))
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, ps))
            {
                while (reader.Read())
                {
                    // count(*) always returns exactly one row, and its value is read as text and
                    // parsed.
                    count = Int32.Parse(DBReaderUtils.GetString(reader, "FCOUNT"));
                }
            }

            return count;
        }

        /// <summary>
        /// 开始时间-当天时间
        /// </summary>
        public int GetSendMailCodeTimes(Context ctx, string mail, DateTime time)
        {
            int count = 0;

            // Same half-open one-day window as the phone count, but matched on FMAIL, which only
            // mail token rows fill.
            string sql = "select count(*) as FCOUNT from T_BAS_FORGETPWDTOKEN where FMAIL=@FMAIL and FSTARTTIME >= @FSTARTTIME and FSTARTTIME < @FSTOPTIME";
            List<SqlParam> ps = new List<SqlParam>{
                new SqlParam("@FMAIL", KDDbType.String, mail),
                new SqlParam("@FSTARTTIME", KDDbType.DateTime, time),
                new SqlParam("@FSTOPTIME", KDDbType.DateTime, time.AddDays(1))
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, ps))
            {
                while (reader.Read())
                {
                    count = Int32.Parse(DBReaderUtils.GetString(reader, "FCOUNT"));
                }
            }

            return count;
        }

        public bool IsPhoneOrMailChecked(Context ctx, string guid, string phoneOrMail)
        {
            bool iscked = false;
            string sql = "";
            SqlParam p = new SqlParam("@FGUID", KDDbType.AnsiString, guid);

            // Reads the flag of the chosen channel ("0" phone, anything else mail). Only the exact
            // string "1" counts as checked.
            if (phoneOrMail == "0")
            { 
                sql="select FISRIGHTPHONE FROM T_BAS_FORGETPWDUSER where FGUID=@FGUID";
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, p))
                {
                    // Returns on the first row read, so with duplicate GUID rows only that row
                    // decides. With no row, iscked stays false.
                    while (reader.Read())
                    {
                        if (DBReaderUtils.GetString(reader, "FISRIGHTPHONE") == "1")
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                
            }
            else
            {   
                 sql="select FISRIGHTMAIL FROM T_BAS_FORGETPWDUSER where FGUID=@FGUID";
                 using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, p))
                 {
                     while (reader.Read())
                     {
                         if (DBReaderUtils.GetString(reader, "FISRIGHTMAIL") == "1")
                         {
                             return true;
                         }
                         else
                         {
                             return false;
                         }
                     }
                 }
            }

            return iscked;

        }

        /// <summary>
        /// Writes FPHONEORMAIL as "0" and fills only FPHONE, which is what GetPhoneOrMailTokenList
        /// matches when style is "0".
        /// </summary>
        public void SavePhoneToken(Context ctx, BusinessEntity.ForgetPassword.TokenInfo token, string guid)
        {
            DBService dbService = new DBService();
            int[] ids = dbService.GetSequenceInt32(ctx, "T_BAS_FORGETPWDTOKEN", 1);
            List<SqlParam> ps = new List<SqlParam>{
                new SqlParam("@FID", KDDbType.Int32, ids.FirstOrDefault()),
                new SqlParam("@FGUID", KDDbType.AnsiString, guid),
                new SqlParam("@FSTARTTIME", KDDbType.DateTime, token.StartTime),
                new SqlParam("@FENDTIME", KDDbType.DateTime, token.EndTime),
                new SqlParam("@FTOKEN", KDDbType.String, token.Token.ToString()),
                new SqlParam("@FPHONEORMAIL", KDDbType.String, "0"),
                new SqlParam("@FPHONE", KDDbType.String, token.phoneNumber)
            };

            string sql = "insert into T_BAS_FORGETPWDTOKEN(FID, FGUID, FSTARTTIME, FENDTIME, FTOKEN, FPHONEORMAIL, FPHONE) values(@FID, @FGUID, @FSTARTTIME, @FENDTIME, @FTOKEN, @FPHONEORMAIL, @FPHONE)";
            dbService.Execute(ctx, sql, ps);
        }

        /// <summary>
        /// Mail counterpart of SavePhoneToken: writes FPHONEORMAIL as "1" and fills only FMAIL,
        /// matching style "1" in GetPhoneOrMailTokenList.
        /// </summary>
        public void SaveMailToken(Context ctx, BusinessEntity.ForgetPassword.TokenInfo token, string guid)
        {
            DBService dbService = new DBService();
            int[] ids = dbService.GetSequenceInt32(ctx, "T_BAS_FORGETPWDTOKEN", 1);
            List<SqlParam> ps = new List<SqlParam>{
                new SqlParam("@FID", KDDbType.Int32, ids.FirstOrDefault()),
                new SqlParam("@FGUID", KDDbType.AnsiString, guid),
                new SqlParam("@FSTARTTIME", KDDbType.DateTime, token.StartTime),
                new SqlParam("@FENDTIME", KDDbType.DateTime, token.EndTime),
                new SqlParam("@FTOKEN", KDDbType.String, token.Token.ToString()),
                new SqlParam("@FPHONEORMAIL", KDDbType.String, "1"),
                new SqlParam("@FMAIL", KDDbType.String, token.mailAddress)
            };

            string sql = "insert into T_BAS_FORGETPWDTOKEN(FID, FGUID, FSTARTTIME, FENDTIME, FTOKEN, FPHONEORMAIL, FMAIL) values(@FID, @FGUID, @FSTARTTIME, @FENDTIME, @FTOKEN, @FPHONEORMAIL, @FMAIL)";
            dbService.Execute(ctx, sql, ps);
        }

        /// <summary>
        /// style picks the channel ("0" phone, "1" mail), and phoneOrMail is the number or address
        /// compared with that channel's column. Any other style returns an empty list. Every
        /// matching row comes back, not just the newest one, which leaves choosing the current code
        /// and checking its window to the caller.
        /// </summary>
        public List<BusinessEntity.ForgetPassword.TokenInfo> GetPhoneOrMailTokenList(Context ctx, string guid, string style, string phoneOrMail)
        {
          List<BusinessEntity.ForgetPassword.TokenInfo> tokenList=new  List<BusinessEntity.ForgetPassword.TokenInfo>();
            string sql;
            if (style == "0")
            {
                List<SqlParam> ps = new List<SqlParam>{
                    new SqlParam("@FGUID", KDDbType.AnsiString, guid),
                    new SqlParam("@FPHONEORMAIL", KDDbType.String, style),
                    new SqlParam("@FPHONE", KDDbType.String, phoneOrMail)
                };
                sql = "select FSTARTTIME,FENDTIME,FTOKEN from T_BAS_FORGETPWDTOKEN where FGUID=@FGUID and FPHONEORMAIL=@FPHONEORMAIL and FPHONE=@FPHONE;";
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, ps))
                {
                    while (reader.Read())
                    {
                        BusinessEntity.ForgetPassword.TokenInfo oneToken = new BusinessEntity.ForgetPassword.TokenInfo();
                        // Times come back as text and are rebuilt with DateTime.Parse under the
                        // current culture.
                        oneToken.StartTime=DateTime.Parse(DBReaderUtils.GetString(reader, "FSTARTTIME"));
                        oneToken.EndTime = DateTime.Parse(DBReaderUtils.GetString(reader, "FENDTIME"));
                        // The contact field is copied from the argument instead of the row,
                        // because the query already filtered on exactly this value.
                        oneToken.phoneNumber = phoneOrMail;
                        oneToken.Token=(DBReaderUtils.GetString(reader, "FTOKEN"));
                        tokenList.Add(oneToken);
                    }
                }
            }
            else if(style=="1")
            {
                List<SqlParam> ps = new List<SqlParam>{
                    new SqlParam("@FGUID", KDDbType.AnsiString, guid),
                    new SqlParam("@FPHONEORMAIL", KDDbType.String, style),
                    new SqlParam("@FMAIL", KDDbType.String, phoneOrMail)
                };
                sql = "select FSTARTTIME,FENDTIME,FTOKEN from T_BAS_FORGETPWDTOKEN where FGUID=@FGUID and FPHONEORMAIL=@FPHONEORMAIL and FMAIL=@FMAIL;";
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, ps))
                {
                    while (reader.Read())
                    {
                        BusinessEntity.ForgetPassword.TokenInfo oneToken = new BusinessEntity.ForgetPassword.TokenInfo();
                        oneToken.StartTime=DateTime.Parse(DBReaderUtils.GetString(reader, "FSTARTTIME"));
                        oneToken.EndTime = DateTime.Parse(DBReaderUtils.GetString(reader, "FENDTIME"));
                        oneToken.mailAddress = phoneOrMail;
                        oneToken.Token=(DBReaderUtils.GetString(reader, "FTOKEN"));
                        tokenList.Add(oneToken);
                    }
                }            
            }
            return tokenList;
        }

        public bool UpdateCheckedToken(Context ctx, string guid)
        {
            // Sets status '1' on every token row of the GUID, not on a single code. IsTokenChecked
            // looks for this value.
            string sql = "update T_BAS_FORGETPWDTOKEN set FISRIGHT='1' where FGUID=@FGUID";
            
            SqlParam p = new SqlParam("@FGUID", KDDbType.AnsiString, guid);
            int debug = DBUtils.Execute(ctx, sql, p);
            if (debug > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsTokenChecked(Context ctx, string guid)
        {
            // True if any token row for the GUID has status '1'. Rows that UpdateSuccessToken has
            // moved to '2' no longer count, so this returns false after that call.
            string sql = "select FISRIGHT from T_BAS_FORGETPWDTOKEN where FGUID=@FGUID";
            SqlParam p = new SqlParam("@FGUID", KDDbType.AnsiString, guid);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, p))
            {
                while (reader.Read())
                {
                    if (DBReaderUtils.GetString(reader, "FISRIGHT") == "1")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool UpdateSuccessToken(Context ctx, string guid)
        {
            // Moves all token rows of the GUID to status '2'. IsTokenChecked does not accept that
            // value, so those codes stop passing the check.
            string sql = "update T_BAS_FORGETPWDTOKEN set FISRIGHT='2' where FGUID=@FGUID";
            SqlParam p = new SqlParam("@FGUID", KDDbType.AnsiString, guid);
            int debug = DBUtils.Execute(ctx, sql, p);
            if (debug > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts one row into the statistics table. UserID is bound as Int64 and ClientType is
        /// stored as its integer enum value.
        /// </summary>
        public void ResetPwdStatistic(Context ctx, Kingdee.BOS.BusinessEntity.ForgetPassword.ForgetPwdStatistic toStatistic)
        {
            DBService dbService = new DBService();
            int[] ids = dbService.GetSequenceInt32(ctx, "T_BAS_FORGETPWDSTATISTIC", 1);
            List<SqlParam> ps = new List<SqlParam>{
                new SqlParam("@FID", KDDbType.Int32, ids.FirstOrDefault()),
                new SqlParam("@FUSERID", KDDbType.Int64, toStatistic.UserID),
                new SqlParam("@FCLIENTTYPE", KDDbType.Int32, (int)toStatistic.ClientType),
                new SqlParam("@FSENDMETHOR", KDDbType.String, toStatistic.SendMethor),
                new SqlParam("@FISRESETPWD", KDDbType.String, toStatistic.IsResetPwd),
                new SqlParam("@FSTCTIME", KDDbType.DateTime, toStatistic.STCTime)
            };

            string sql = "insert into T_BAS_FORGETPWDSTATISTIC(FID, FUSERID, FCLIENTTYPE, FSENDMETHOR, FISRESETPWD, FSTCTIME) values(@FID, @FUSERID, @FCLIENTTYPE, @FSENDMETHOR, @FISRESETPWD, @FSTCTIME)";
            dbService.Execute(ctx, sql, ps);
        }


    }
}
