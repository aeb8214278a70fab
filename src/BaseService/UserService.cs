/*
 * Manages user records in T_SEC_USER and the tables around them: passport links, login-token rows,
 * staff links, phone encryption, signet and face images, watermark settings, session kick-out and
 * password checks. Most methods run one or two SQL statements through DBUtils. Where FPHONE may
 * hold encrypted values, they use DBExtendUtils with the list built by SetIsNeedEncry. The
 * registered-user region ties local users to the cloud licence: RegUserSyncByUserIds uploads users
 * in batches (PostRegUser, polled through CheckSyncStateResult), then ImportRegUser matches the
 * licence's users back by name or passport, and finally a queued task refreshes the licence view.
 * Failure counters travel by ref into SaveRegUserLog, which writes a log record and raises the
 * counter in one step, while SaveUserPassport and the private UpdateUserPassportId together keep
 * each passport id on a single user.
 */
using Kingdee.BOS.App.Core.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Web.Script.Serialization;

using Kingdee.BOS;
using Kingdee.BOS.App.Core.BaseService.Repository;
using Kingdee.BOS.App.Core.BaseService.UserVerify;
using Kingdee.BOS.App.Core.YunZhiJia;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.ManagementCenter;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;

namespace Kingdee.BOS.App.Core.BaseService
{
    /// <summary>
    /// 用户服务
    /// </summary>
    public class UserService : IUserService
    {
        // 云平台接口应用ID
        private const string RegUserClientId = "<client-id>";
        // 云平台接口应用密钥
        private const string RegUserClientSecret = "<client-secret>";

        /// <summary>
        /// 获取有效用户数
        /// </summary>
        public long GetValidUserCount(Context ctx, string formId)
        {
            // Counts users whose forbid status is 'A' and whose FUSERTYPE is '1'. These are the
            // same two codes that CreateUserByLicRegUser writes for users created from the
            // licence.
            string sql = "select count(fuserid) from t_sec_user where fforbidstatus='A' and FUSERTYPE='1'";
            // The count is read as an int with 0 as the default value and widened to long on
            // return, so an empty table gives 0.
            return DBUtils.ExecuteScalar<int>(ctx, sql, 0);
        }

        /// <summary>
        /// 获取用户的HTML布局表单
        /// </summary>
        public string GetPageFormId(Context ctx)
        {
            // Finds the form id of an HTML layout assigned to the current user by joining the
            // layout table to its user table on FID and filtering on fIsHtml '1'.
            string sql = @"select l.fformid from t_bas_layout l,T_BAS_LAYOUTUSER luser 
                                  where l.fid = luser.fid and luser.fuserid={0} and fIsHtml='1'";
            // The current user id is formatted into the statement text rather than bound as a
            // parameter. When no layout matches, the empty string passed as the default comes
            // back. When several match, the scalar is the first column of whichever row the
            // database returns first.
            sql = string.Format(sql, ctx.UserId);
            return DBUtils.ExecuteScalar<string>(ctx, sql, "");
        }

        /// <summary>
        /// Same lookup as GetUserPassportByUserID but taking an int id. Returns null when the user
        /// has no T_SEC_USERPASSPORT row, otherwise only the first row read.
        /// </summary>
        [Obsolete("userId格式不对使用新接口：GetUserPassportByUserID")]
        public UserPassportInfo GetUserPassport(Context ctx, int userId)
        {
            UserPassportInfo passportInfo = null;
            string sql = "select FUSERID,FPASSPORTID,FACCESSTOKEN,FEXPIRESIN,FMODIFIEDDATE from T_SEC_USERPASSPORT where FUSERID=@FUSERID";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FUSERID", KDDbType.Int64, userId)))
            {
                if (reader.Read())
                {
                    passportInfo = new UserPassportInfo();
                    passportInfo.AccessToken = DBReaderUtils.GetString(reader, "FACCESSTOKEN");
                    passportInfo.ExpireIn = DBReaderUtils.GetInt(reader, "FEXPIRESIN");
                    passportInfo.ModifiedDate = DBReaderUtils.GetDateTime(reader, "FMODIFIEDDATE");
                    passportInfo.PassportID = DBReaderUtils.GetString(reader, "FPASSPORTID");
                    // Here the id is read from the row as text and parsed with long.Parse, whereas
                    // the newer overload copies the argument.
                    passportInfo.UserID = long.Parse(DBReaderUtils.GetString(reader, "FUSERID"));
                }
            }
            return passportInfo;
        }

        /// <summary>
        /// Returns null when no passport row exists for the user. Only the first row is read;
        /// SaveUserPassport deletes by user before inserting, so rows written through it leave at
        /// most one per user.
        /// </summary>
        public UserPassportInfo GetUserPassportByUserID(Context ctx, long userId)
        {
            UserPassportInfo passportInfo = null;
            string sql = "select FUSERID,FPASSPORTID,FACCESSTOKEN,FEXPIRESIN,FMODIFIEDDATE from T_SEC_USERPASSPORT where FUSERID=@FUSERID";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FUSERID", KDDbType.Int64, userId)))
            {
                if (reader.Read())
                {
                    passportInfo = new UserPassportInfo();
                    passportInfo.AccessToken = DBReaderUtils.GetString(reader, "FACCESSTOKEN");
                    passportInfo.ExpireIn = DBReaderUtils.GetInt(reader, "FEXPIRESIN");
                    passportInfo.ModifiedDate = DBReaderUtils.GetDateTime(reader, "FMODIFIEDDATE");
                    passportInfo.PassportID = DBReaderUtils.GetString(reader, "FPASSPORTID");
                    // The argument is copied instead of reading the column; the two are equal
                    // because the WHERE clause filters on this id.
                    passportInfo.UserID = userId;
                }
            }
            return passportInfo;
        }

        /// <summary>
        /// 保存用户通行证
        /// </summary>
        public void SaveUserPassport(Context ctx, UserPassportInfo passportInfo)
        {
            // An empty or whitespace passport id is logged and ignored, so no row is deleted,
            // inserted or updated. Callers such as AddNewRegUser may pass a licence user without a
            // passport and simply get a no-op.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(passportInfo.PassportID))
            {
                Logger.Info("BOS", "Can Not Get UserPassportID userId:" + passportInfo.UserID);
                return;
            }
            // TransactionScopeOption.Required joins an enclosing transaction when one exists. The
            // two deletes, the insert and the T_SEC_USER update therefore commit or roll back
            // together, and leaving the block without Complete discards them.
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                string deleteByUserSql = "delete from T_SEC_USERPASSPORT where FUSERID=@FUSERID";
                string deleteByPassportSql = "delete from T_SEC_USERPASSPORT where FPASSPORTID=@FPASSPORTID";
                string insertSql = @"insert into T_SEC_USERPASSPORT(FUSERID,FPASSPORTID,FACCESSTOKEN,FEXPIRESIN,FMODIFIEDDATE)
values(@FUSERID,@FPASSPORTID,@FACCESSTOKEN,@FEXPIRESIN,@FMODIFIEDDATE)";
                // Both deletes run before the insert, so the table ends with exactly one row for
                // this user and one for this passport. Example: user 7 holds P1 and user 9 holds
                // P2; saving user 7 with P2 removes both rows and inserts (7, P2), leaving user 9
                // without a passport row.
                DBUtils.Execute(ctx, deleteByUserSql, new SqlParam("@FUSERID", KDDbType.Int64, passportInfo.UserID));
                DBUtils.Execute(ctx, deleteByPassportSql, new SqlParam("@FPASSPORTID", KDDbType.AnsiString, passportInfo.PassportID));
                // FMODIFIEDDATE is always the server's current time; passportInfo.ModifiedDate is
                // not written. AccessToken and ExpireIn are stored exactly as the caller filled
                // them, which for callers that only set the ids means their unset values.
                DBUtils.Execute(ctx, insertSql, new List<SqlParam>
                {
                    new SqlParam("@FUSERID", KDDbType.Int64, passportInfo.UserID),
                    new SqlParam("@FPASSPORTID", KDDbType.AnsiString, passportInfo.PassportID),
                    new SqlParam("@FACCESSTOKEN", KDDbType.AnsiString, passportInfo.AccessToken),
                    new SqlParam("@FEXPIRESIN", KDDbType.Int32, passportInfo.ExpireIn),
                    new SqlParam("@FMODIFIEDDATE", KDDbType.DateTime, DateTime.Now)
                });
                // Mirrors the passport id onto T_SEC_USER.FKDPASSPORTID inside the same
                // transaction, taking it away from any other user who held it.
                UpdateUserPassportId(ctx, passportInfo.UserID, passportInfo.PassportID);
                scope.Complete();
            }
        }

        /// <summary>
        /// 修复用户通行证
        /// </summary>
        public void RepairUserPassportId(Context ctx)
        {
            // Rebuilds T_SEC_USER.FKDPASSPORTID from every T_SEC_USERPASSPORT row. Each row moves
            // its passport id onto its user and clears it from all others, so if two rows share a
            // passport, the row read last keeps it. No transaction is opened here, so each row's
            // two updates stand on their own.
            string sql = "select FUSERID,FPASSPORTID,FACCESSTOKEN,FEXPIRESIN,FMODIFIEDDATE from T_SEC_USERPASSPORT";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    string passportId = DBReaderUtils.GetString(reader, "FPASSPORTID");
                    string userIdText = DBReaderUtils.GetString(reader, "FUSERID");
                    long userId = long.Parse(userIdText);
                    UpdateUserPassportId(ctx, userId, passportId);
                }
            }
        }

        /// <summary>
        /// Keeps a passport id on at most one T_SEC_USER row: it first blanks the id on every other
        /// user holding it, then sets it on userId. Both statements bind the same parameter list.
        /// Example: users 100 and 200 both hold P1; calling with (200, P1) sets user 100's column
        /// to '' and leaves 200 with P1. The overload taking a LoggedOnUserInfo sets the column
        /// without this clearing step.
        /// </summary>
        private void UpdateUserPassportId(Context ctx, long userId, string passportID)
        {
            string clearSql = "update T_SEC_USER set FKDPASSPORTID='' where FUSERID!=@FUSERID and FKDPASSPORTID=@FKDPASSPORTID";
            string updateSql = "update T_SEC_USER set FKDPASSPORTID=@FKDPASSPORTID where FUSERID=@FUSERID";
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FKDPASSPORTID", KDDbType.AnsiString, passportID));
            sqlParams.Add(new SqlParam("@FUSERID", KDDbType.Int64, userId));
            DBUtils.Execute(ctx, clearSql, sqlParams);
            DBUtils.Execute(ctx, updateSql, sqlParams);
        }

        public void SaveUserPassportIDE(Context ctx, UserPassportInfo passportInfo)
        {
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                // Any row sharing either the passport id or the access token is removed before the
                // insert, so repeated logins with the same passport or token leave a single row.
                // This method has no empty-passport check, unlike SaveUserPassport.
                string deleteSql = "delete from T_SEC_USERIDEPORT where FPASSPORTID=@FPASSPORTID or FACCESSTOKEN=@FACCESSTOKEN";
                string insertSql = @"insert into T_SEC_USERIDEPORT(FUSERID,FPASSPORTID,FACCESSTOKEN,FEXPIRESIN,FMODIFIEDDATE)
values(@FUSERID,@FPASSPORTID,@FACCESSTOKEN,@FEXPIRESIN,@FMODIFIEDDATE)";
                DBUtils.Execute(ctx, deleteSql, new List<SqlParam>
                {
                    new SqlParam("@FPASSPORTID", KDDbType.AnsiString, passportInfo.PassportID),
                    new SqlParam("@FACCESSTOKEN", KDDbType.AnsiString, passportInfo.AccessToken)
                });
                DBUtils.Execute(ctx, insertSql, new List<SqlParam>
                {
                    new SqlParam("@FUSERID", KDDbType.Int64, passportInfo.UserID),
                    new SqlParam("@FPASSPORTID", KDDbType.AnsiString, passportInfo.PassportID),
                    new SqlParam("@FACCESSTOKEN", KDDbType.AnsiString, passportInfo.AccessToken),
                    new SqlParam("@FEXPIRESIN", KDDbType.Int32, passportInfo.ExpireIn),
                    new SqlParam("@FMODIFIEDDATE", KDDbType.DateTime, DateTime.Now)
                });
                scope.Complete();
            }
        }

        /// <summary>
        /// 检查通行证登录后用户是否修改过密码
        /// </summary>
        public bool CheckUserPassportChange(Context ctx, string AccessToken)
        {
            // Reports whether the user behind an access token set a new password after the token
            // row was written. It reads FUserId and FModifiedDate from T_SEC_USERIDEPORT, the
            // table SaveUserPassportIDE fills, then the newest T_SEC_PASSWORDHISTORY entry. It
            // returns true only when that entry is strictly later. Example: a token row stamped
            // 09:00 and a newest password created 10:30 give true; a password created 08:00 gives
            // false.
            bool isChanged = false;
            long userId = 0;
            try
            {
                DateTime passwordDate = DateTime.MinValue;
                DateTime modifiedDate = DateTime.Now;
                string sql = "select FUserId,FModifiedDate from T_SEC_USERIDEPORT where fAccessToken = @AccessToken";
                SqlParam tokenParam = new SqlParam("@AccessToken", KDDbType.String, AccessToken);
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, tokenParam))
                {
                    // An unknown token ends the check with false, and so does a user with no
                    // password history in the next query.
                    if (!reader.Read())
                    {
                        return false;
                    }
                    userId = reader["FUserId"] != DBNull.Value ? Convert.ToInt64(reader["FUserId"]) : 0;
                    // A null modified date becomes DateTime.MinValue, so any dated password entry
                    // then counts as a change. A null user id falls back to 0 and finds no
                    // history.
                    modifiedDate = reader["FModifiedDate"] != DBNull.Value ? Convert.ToDateTime(reader["FModifiedDate"]) : DateTime.MinValue;
                }

                // Sorted newest first, so the single Read below takes the latest password creation
                // date.
                string historySql = "select fcreatedate from T_SEC_PASSWORDHISTORY where FUserId = @FUserId order by fcreatedate desc";
                SqlParam userParam = new SqlParam("@FUserId", KDDbType.Int64, userId);
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, historySql, userParam))
                {
                    if (!reader.Read())
                    {
                        return false;
                    }
                    passwordDate = reader["fcreatedate"] != DBNull.Value ? Convert.ToDateTime(reader["fcreatedate"]) : DateTime.MinValue;
                }
                // DateTime.Compare returns a positive value only when passwordDate is later; equal
                // timestamps count as unchanged.
                isChanged = DateTime.Compare(passwordDate, modifiedDate) > 0;
            }
            catch (Exception ex)
            {
                // Any database or conversion error is logged and the method returns false,
                // treating the token as unchanged.
                Logger.Error("BOS CheckUserPassportChange", ex.Message, ex);
            }
            return isChanged;
        }

        /// <summary>
        /// 根据手机或邮箱更新用户通行证
        /// </summary>
        public void UpdateUserPassportId(Context ctx, List<LoggedOnUserInfo> users)
        {
            try
            {
                // Links each licence user's passport to the local user found by phone or email;
                // user.Phone may hold an email address, which GetUserIdByPhoneORMail accepts.
                // Entries without a match, where the id is 0, are skipped. Each save opens its own
                // scope in SaveUserPassport, so users saved before an exception stay saved; the
                // rest are skipped and the exception is only logged.
                if (ObjectUtils.IsNullOrEmpty(users) || users.Count <= 0)
                {
                    return;
                }
                UserPassportInfo passportInfo = null;
                foreach (LoggedOnUserInfo user in users)
                {
                    // Only PassportID and UserID are set, so the stored row carries the object's
                    // unset access token and expiry values.
                    passportInfo = new UserPassportInfo();
                    passportInfo.PassportID = user.KDPassportId;
                    passportInfo.UserID = GetUserIdByPhoneORMail(ctx, user.Phone);
                    if (passportInfo.UserID != 0)
                    {
                        SaveUserPassport(ctx, passportInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BOS UpdateUserPassportId", ex.Message, ex);
            }
        }

        /// <summary>
        /// Removes every T_SEC_USERIDEPORT row matching the passport id or the access token. Either
        /// match is enough, so a call with one known value and one unmatched value still deletes by
        /// the known one.
        /// </summary>
        public void DeleteUserPassportIDE(Context ctx, string passId, string accessToken)
        {
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                string deleteSql = "delete from T_SEC_USERIDEPORT where FPASSPORTID=@FPASSPORTID or FACCESSTOKEN=@FACCESSTOKEN";
                DBUtils.Execute(ctx, deleteSql, new List<SqlParam>
                {
                    new SqlParam("@FPASSPORTID", KDDbType.AnsiString, passId),
                    new SqlParam("@FACCESSTOKEN", KDDbType.AnsiString, accessToken)
                });
                scope.Complete();
            }
        }

        /// <summary>
        /// 激活通行证
        /// </summary>
        public void ActivateKdPassport(Context ctx, string passportId)
        {
            // Activation happens once per passport id: if a T_SEC_USERPASSPORTACTIVATE row already
            // exists, the call ends without changes. This check runs before the transaction below
            // is opened.
            string querySql = "select FPASSPORTID from T_SEC_USERPASSPORTACTIVATE where FPASSPORTID=@FPASSPORTID";
            SqlParam queryParam = new SqlParam("@FPASSPORTID", KDDbType.AnsiString, passportId);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, querySql, queryParam))
            {
                if (reader.Read())
                {
                    return;
                }
            }
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                // Marks every user whose FKDPASSPORTID equals this passport as registered, then
                // records the activation time; both writes commit together. If no user holds the
                // passport yet, only the activation row is written. Later calls then stop at the
                // existence check and do not repeat the update.
                string updateSql = "Update T_SEC_USER set FIsRegister='1' where FKDPASSPORTID=@FKDPASSPORTID";
                SqlParam updateParam = new SqlParam("@FKDPASSPORTID", KDDbType.AnsiString, passportId);
                string insertSql = "insert T_SEC_USERPASSPORTACTIVATE(FPASSPORTID,FACTIVATEDATE)values(@FPASSPORTID,@FACTIVATEDATE)";
                List<SqlParam> insertParams = new List<SqlParam>()
                {
                    new SqlParam("@FPASSPORTID", KDDbType.AnsiString, passportId),
                    new SqlParam("@FACTIVATEDATE", KDDbType.DateTime, DateTime.Now)
                };
                DBUtils.Execute(ctx, updateSql, updateParam);
                DBUtils.Execute(ctx, insertSql, insertParams);
                scope.Complete();
            }
        }

        /// <summary>
        /// True once ActivateKdPassport has recorded this passport id; the same query guards
        /// ActivateKdPassport itself.
        /// </summary>
        public bool IsActivateKdPassport(Context ctx, string passportId)
        {
            string sql = "select FPASSPORTID from T_SEC_USERPASSPORTACTIVATE where FPASSPORTID=@FPASSPORTID";
            SqlParam param = new SqlParam("@FPASSPORTID", KDDbType.AnsiString, passportId);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, param))
            {
                if (reader.Read())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取用户关联的岗位、员工、部门、业务员
        /// </summary>
        public UserLink GetUserLinkInfo(Context ctx, long userId)
        {
            // Collects the post, employee, department and salesperson entry ids from the staff
            // records linked to a user. The user's FLINKOBJECT is matched to an employee's
            // FPERSONID only when the user's FTYPE is '1'. Users of other types get back a
            // UserLink that carries just the id.
            UserLink userLink = new UserLink();
            userLink.UserId = userId;
            // The user id is formatted into the SQL text. The LEFT JOIN keeps staff rows that have
            // no operator entry, and those rows give a null OPERATORID.
            string sql = string.Format(@"SELECT t.FPOSTID,t.FEMPINFOID,t.FDEPTID,O.FENTRYID AS OPERATORID
FROM T_SEC_user r
INNER JOIN T_HR_EMPINFO c  ON r.FLINKOBJECT=c.FPERSONID AND r.FTYPE='1'
INNER JOIN T_BD_STAFF t ON c.FID=t.FEMPINFOID
LEFT JOIN T_BD_OPERATORENTRY O ON t.FSTAFFID=O.FSTAFFID
WHERE r.FUSERID = {0}", userId);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    int? postId = DBReaderUtils.GetIntEx(reader, "FPOSTID");
                    int? empInfoId = DBReaderUtils.GetIntEx(reader, "FEMPINFOID");
                    int? deptId = DBReaderUtils.GetIntEx(reader, "FDEPTID");
                    int? operatorId = DBReaderUtils.GetIntEx(reader, "OPERATORID");
                    // Each row is checked on its own, and null or zero ids are dropped. An id
                    // shared by several staff rows, such as one department, is offered to its list
                    // once per row.
                    if (postId.HasValue && postId.Value != 0)
                    {
                        userLink.MyPosts.Add(postId.Value);
                    }
                    if (empInfoId.HasValue && empInfoId.Value != 0)
                    {
                        userLink.MyEmployees.Add(empInfoId.Value);
                    }
                    if (deptId.HasValue && deptId.Value != 0)
                    {
                        userLink.MyDepts.Add(deptId.Value);
                    }
                    if (operatorId.HasValue && operatorId.Value != 0)
                    {
                        userLink.MyOperators.Add(operatorId.Value);
                    }
                }
            }
            return userLink;
        }

        /// <summary>
        /// 获取用户关联的有效岗位、员工、部门、业务员
        /// </summary>
        public UserLink GetUserValidLinkInfo(Context ctx, long userId)
        {
            // Same link lookup as GetUserLinkInfo, with two differences. The INNER JOIN on
            // T_ORG_POST drops staff rows whose post id has no post record. Ids are collected only
            // from staff rows whose forbid status is 'A'. The user id is bound as a parameter here
            // instead of formatted into the text.
            UserLink userLink = new UserLink();
            userLink.UserId = userId;
            string sql = @"SELECT t.FPOSTID,t.FEMPINFOID,t.FDEPTID,O.FENTRYID AS OPERATORID,T.FFORBIDSTATUS FFORBIDSTATUS
FROM T_SEC_USER r
INNER JOIN T_HR_EMPINFO c  ON r.FLINKOBJECT=c.FPERSONID AND r.FTYPE='1'
INNER JOIN T_BD_STAFF t ON c.FID=t.FEMPINFOID
INNER JOIN T_ORG_POST P ON P.FPOSTID = T.FPOSTID
LEFT JOIN T_BD_OPERATORENTRY O ON t.FSTAFFID=O.FSTAFFID
WHERE r.FUSERID = @FUSERID";
            SqlParam userParam = new SqlParam("@FUSERID", KDDbType.Int64, userId);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, userParam))
            {
                while (reader.Read())
                {
                    int? postId = DBReaderUtils.GetIntEx(reader, "FPOSTID");
                    int? empInfoId = DBReaderUtils.GetIntEx(reader, "FEMPINFOID");
                    int? deptId = DBReaderUtils.GetIntEx(reader, "FDEPTID");
                    int? operatorId = DBReaderUtils.GetIntEx(reader, "OPERATORID");
                    // A null status becomes the empty string, which fails the 'A' test below, so
                    // such rows add nothing to the lists.
                    string forbidStatus = reader["FFORBIDSTATUS"] is DBNull ? string.Empty : DBReaderUtils.GetString(reader, "FFORBIDSTATUS");
                    if (postId.HasValue && postId.Value != 0)
                    {
                        // IsAssignedPosition is set from any row with a post, including staff rows
                        // whose status is not 'A'. A user can therefore be marked as assigned
                        // while MyPosts stays empty.
                        userLink.IsAssignedPosition = true;
                    }
                    // The comparison ignores case, so a lower-case 'a' status also counts.
                    if (StringUtils.EqualsIgnoreCase(forbidStatus, "A"))
                    {
                        if (postId.HasValue && postId.Value != 0)
                        {
                            userLink.MyPosts.Add(postId.Value);
                        }
                        if (empInfoId.HasValue && empInfoId.Value != 0)
                        {
                            userLink.MyEmployees.Add(empInfoId.Value);
                        }
                        if (deptId.HasValue && deptId.Value != 0)
                        {
                            userLink.MyDepts.Add(deptId.Value);
                        }
                        if (operatorId.HasValue && operatorId.Value != 0)
                        {
                            userLink.MyOperators.Add(operatorId.Value);
                        }
                    }
                }
            }
            return userLink;
        }

        /// <summary>
        /// 通过手机号获取用户ID
        /// </summary>
        public long GetUserIdByPhone(Context ctx, string phone)
        {
            // Returns the id of the user with this phone, or 0 when none matches. A null phone is
            // treated as the empty string in both modes.
            string sql = "SELECT FUSERID FROM T_SEC_USER WHERE FPHONE=@FPHONE";
            SqlParam phoneParam = new SqlParam("@FPHONE", KDDbType.AnsiString, phone ?? string.Empty);
            // The user operation config decides whether phones are stored encrypted.
            // CreatePhoneEncryptSqlObject and UpdateRegUserPhone fill FPHONE_SHA with the same
            // AesEncrypUtils.GetSha256Hash, so the hash built below compares equal to the stored
            // one.
            var config = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            // With phone encryption on, the lookup goes through the FPHONE_SHA column using the
            // SHA-256 hash of the phone instead of the plain FPHONE column.
            if (config.UserPhoneEncry)
            {
                phone = AesEncrypUtils.GetSha256Hash(phone ?? string.Empty);
                sql = "SELECT FUSERID FROM T_SEC_USER WHERE FPHONE_SHA=@FPHONE_SHA";
                phoneParam = new SqlParam("@FPHONE_SHA", KDDbType.AnsiString, phone);
            }
            long userId = 0;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, phoneParam))
            {
                while (reader.Read())
                {
                    // Each Read overwrites userId, so when several users share the phone, the last
                    // row read wins.
                    userId = long.Parse(DBReaderUtils.GetString(reader, "FUSERID"));
                }
                reader.Close();
            }
            return userId;
        }

        /// <summary>
        /// 通过手机号或邮箱获取用户ID
        /// </summary>
        public long GetUserIdByPhoneORMail(Context ctx, string phone)
        {
            // Looks up a user id by phone or email, so the argument must not be null. A value
            // without '@' is treated as a phone and passed through
            // FieldEncryptionHelper.Encryption before comparison. A value containing '@' is used
            // unchanged as an email.
            if (!phone.Contains("@"))
            {
                phone = ObjectUtils.GetString(new FieldEncryptionHelper(ctx).Encryption(phone, true));
            }
            // Leading '+' characters are stripped from the resulting string, after any encryption.
            // The value is then tried as is against FPHONE and FEMAIL, and with a single '+'
            // prefixed against FPHONE.
            string trimmedPhone = phone.TrimStart('+');
            string sql = "SELECT FUSERID FROM T_SEC_USER WHERE FPHONE=@FPHONE or FEMAIL=@FEMAIL or  FPHONE=@FPLUSPHONE ";
            List<SqlParam> sqlParams = new List<SqlParam>
            {
                new SqlParam("@FPHONE", KDDbType.AnsiString, trimmedPhone),
                new SqlParam("@FEMAIL", KDDbType.AnsiString, trimmedPhone),
                new SqlParam("@FPLUSPHONE", KDDbType.AnsiString, "+" + trimmedPhone)
            };
            long userId = 0;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                // Returns 0 when nothing matches; with several matches the last row read wins.
                while (reader.Read())
                {
                    userId = long.Parse(DBReaderUtils.GetString(reader, "FUSERID"));
                }
                reader.Close();
            }
            return userId;
        }

        /// <summary>
        /// 通过手机号获取用户名
        /// </summary>
        public List<string> GetUserNameByPhone(Context ctx, List<string> userPhone)
        {
            // Maps a list of phones to user names. GetSqlWithCardinality builds a subquery over a
            // table-valued parameter whose rows are exposed as b.FID, sized from the distinct
            // phone count, and EXISTS tests each user against it.
            string cardinalitySql = StringUtils.GetSqlWithCardinality(userPhone.Distinct().Count(), "@FPHONE", 2, false);
            string sql = "SELECT FNAME FROM T_SEC_USER WHERE EXISTS (" + cardinalitySql + "  WHERE b.FID=FPHONE)";
            List<string> userNames = new List<string>();
            // The list is empty when phone encryption is off; it is handed to DBExtendUtils
            // together with the statement.
            List<EncryptFieldInfo> encryptFields = SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            List<SqlParam> sqlParams = new List<SqlParam>();
            var config = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            // With encryption on, the statement and parameter switch to FPHONE_SHA, and
            // YunZhiJiaService.GetPhoneSHA hashes the distinct phones before they are sent as a
            // varchar table.
            if (config.UserPhoneEncry)
            {
                cardinalitySql = StringUtils.GetSqlWithCardinality(userPhone.Distinct().Count(), "@FPHONE_SHA", 2, false);
                sql = "SELECT FNAME FROM T_SEC_USER WHERE EXISTS (" + cardinalitySql + "  WHERE b.FID=FPHONE_SHA)";
                List<string> phoneShas = new YunZhiJiaService().GetPhoneSHA(userPhone.Distinct().ToList());
                sqlParams.Add(new SqlParam("@FPHONE_SHA", KDDbType.udt_varchartable, phoneShas.Distinct().ToArray()));
            }
            else
            {
                sqlParams.Add(new SqlParam("@FPHONE", KDDbType.udt_varchartable, userPhone.ToArray()));
            }
            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, sql, sqlParams, encryptFields))
            {
                while (reader.Read())
                {
                    // Names come back in database order, one per matching user, so users sharing a
                    // phone each appear.
                    userNames.Add(reader.GetString(0));
                }
                reader.Close();
            }
            return userNames;
        }

        /// <summary>
        /// 通过用户ID获取手机信息
        /// </summary>
        public List<PhoneInfo> GetUsePhoneById(Context ctx, List<string> UserIds)
        {
            // Returns the phone and name of each listed user id. Ids are sent as an int table of
            // distinct values, and an empty list returns an empty result without a query.
            string cardinalitySql = StringUtils.GetSqlWithCardinality(UserIds.Distinct().Count(), "@FUSERID", 1, false);
            List<PhoneInfo> phoneInfos = new List<PhoneInfo>();
            if (UserIds.Count() > 0)
            {
                string sql = "SELECT FUSERID,FPHONE,FNAME FROM T_SEC_USER WHERE EXISTS (" + cardinalitySql + " WHERE b.FID=FUSERID)";
                List<EncryptFieldInfo> encryptFields = SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
                List<SqlParam> sqlParams = new List<SqlParam>();
                sqlParams.Add(new SqlParam("@FUSERID", KDDbType.udt_inttable, UserIds.Distinct().ToArray()));
                using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, sql, sqlParams, encryptFields))
                {
                    while (reader.Read())
                    {
                        long userId = -1;
                        string userIdText = ObjectUtils.GetString(reader.GetValue(0));
                        // long.TryParse sets userId to 0 when the text is not a number, so the
                        // starting value of -1 is never kept.
                        long.TryParse(userIdText, out userId);
                        PhoneInfo phoneInfo = new PhoneInfo(userId, ObjectUtils.GetString(reader.GetValue(1)), ObjectUtils.GetString(reader.GetValue(2)));
                        phoneInfos.Add(phoneInfo);
                    }
                    reader.Close();
                }
            }
            return phoneInfos;
        }

        /// <summary>
        /// 获取所有普通用户
        /// </summary>
        public List<UserMapInfo> GetAllUsers(Context ctx)
        {
            // Reads ordinary users (FUSERTYPE '1') with ids above 16394, passing the FPHONE
            // encrypted-field list to the reader.
            string sql = " select FUSERID,FNAME,FPHONE,FEMAIL,FFORBIDSTATUS from T_SEC_USER usr where fuserid>16394 and  FUSERTYPE='1'  ";
            List<UserMapInfo> users = new List<UserMapInfo>();
            List<EncryptFieldInfo> encryptFields = SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, sql, null, encryptFields))
            {
                while (reader.Read())
                {
                    UserMapInfo user = new UserMapInfo();
                    user.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    user.Phone = DBReaderUtils.GetString(reader, "FPHONE");
                    user.email = DBReaderUtils.GetString(reader, "FEMAIL");
                    string forbidStatus = DBReaderUtils.GetString(reader, "FFORBIDSTATUS");
                    string userIdText = DBReaderUtils.GetString(reader, "FUSERID");
                    // UserId keeps its default when the id text is not an integer.
                    if (StringUtils.IsInt(userIdText))
                    {
                        user.UserId = long.Parse(userIdText);
                    }
                    // Forbid status 'A' maps to "1"; every other value, including empty, maps to
                    // "2".
                    user.status = forbidStatus != "A" ? "2" : "1";
                    users.Add(user);
                }
            }
            return users;
        }

        /// <summary>
        /// 获取内部用户
        /// </summary>
        public List<RegUserInfo> GetInnerUsers(Context ctx)
        {
            // Same user set as GetAllUsers, read into RegUserInfo objects; UpdateDBUserInfo
            // compares their groups with the licence.
            string sql = " select FUSERID,FNAME,FPHONE,FEMAIL,FFORBIDSTATUS,FAPPGROUP,FKDPASSPORTID,FUSERACCOUNT from T_SEC_USER usr where fuserid>16394 and  FUSERTYPE='1'  ";
            List<RegUserInfo> users = new List<RegUserInfo>();
            List<EncryptFieldInfo> encryptFields = SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, sql, null, encryptFields))
            {
                while (reader.Read())
                {
                    RegUserInfo user = new RegUserInfo();
                    user.UserID = long.Parse(DBReaderUtils.GetString(reader, "FUSERID"));
                    user.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    user.KDPassportId = DBReaderUtils.GetString(reader, "FKDPASSPORTID").Trim();
                    // StringUtils.GetFirstString picks from FPHONE and FEMAIL in that order, so
                    // this one field carries either a phone or an email. Licence-side code tells
                    // the two apart by the presence of '@'.
                    user.Phone = StringUtils.GetFirstString(new List<string> { DBReaderUtils.GetString(reader, "FPHONE"), DBReaderUtils.GetString(reader, "FEMAIL") });
                    user.UserAccount = DBReaderUtils.GetString(reader, "FUSERACCOUNT");
                    // Passport, group and status are trimmed so that padded column values compare
                    // equal to the trimmed values they are checked against.
                    user.ApplicationGroup = DBReaderUtils.GetString(reader, "FAPPGROUP").Trim();
                    user.ForbidStatus = DBReaderUtils.GetString(reader, "FFORBIDSTATUS").Trim();
                    users.Add(user);
                }
            }
            return users;
        }

        /// <summary>
        /// 更新用户许可分组
        /// </summary>
        public ResultInfo UpdateUserGroup(Context ctx, List<RegUserInfo> userList)
        {
            ResultInfo result = new ResultInfo(string.Empty, true);
            try
            {
                List<SqlObject> sqlObjects = new List<SqlObject>();
                string sql = "update T_SEC_USER set FAPPGROUP=@FAPPGROUP where FUSERID=@FUSERID ";
                foreach (RegUserInfo user in userList)
                {
                    // Only users with ids above 16394 are updated; the rest are skipped without
                    // any message.
                    if (user.UserID > 16394)
                    {
                        List<SqlParam> sqlParams = new List<SqlParam>();
                        sqlParams.Add(new SqlParam("@FAPPGROUP", KDDbType.AnsiString, user.ApplicationGroup));
                        sqlParams.Add(new SqlParam("@FUSERID", KDDbType.Int64, user.UserID));
                        sqlObjects.Add(new SqlObject(sql, sqlParams));
                    }
                }
                // No statement is sent when every user was filtered out, and the result still
                // reports success. Any exception is returned as an unsuccessful result carrying
                // its message.
                if (sqlObjects.Count > 0)
                {
                    DBUtils.ExecuteBatch(ctx, sqlObjects);
                }
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 重置用户密码
        /// </summary>
        public ResultInfo ResetUserPassword(Context ctx, long userId, string password)
        {
            // The new password is checked against the password policy before anything is written.
            // A failing password returns an unsuccessful result with a localized message and
            // changes nothing.
            ResultInfo result = new ResultInfo(string.Empty, true);
            IPasswordPolicyService policyService = ServiceFactory.GetPasswordPolicyService(ctx);
            bool isValid = policyService.CheckPassword(ctx, password);
            if (!isValid)
            {
                result.Successful = false;
                result.Message = ResManager.LoadKDString("密码不符合系统设置的密码策略规则，请重新修改密码！", "002002000005500", SubSystemType.BOS);
                return result;
            }
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            IViewService viewService = ServiceFactory.GetViewService(ctx);
            FormMetadata formMetadata = (FormMetadata)metaDataService.Load(ctx, "SEC_User", true);
            // The user object is loaded only for its Salt, which GenVSecurityPW combines with the
            // plain password to produce the stored value.
            DynamicObject user = viewService.LoadSingle(ctx, userId, formMetadata.BusinessInfo.GetDynamicObjectType());
            string securityPassword = ConfidentialDataSecurityUtil.GenVSecurityPW(password, user["Salt"].ToString());
            string sql = "Update t_sec_user set FPassword=@FPassword where FUserId=@FUserId";
            List<SqlParam> sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FPassword", KDDbType.AnsiString, securityPassword),
                new SqlParam("@FUserId", KDDbType.Int64, userId)
            };
            // The value is written with direct SQL, and success is reported even when no row
            // matched userId.
            DBUtils.Execute(ctx, sql, sqlParams);
            return result;
        }

        /// <summary>
        /// 更新人脸图片
        /// </summary>
        public bool UpdateFaceImage(Context ctx, long userId, string imagebase64, string uid)
        {
            // A zero user id or an empty image returns false without writing anything. The text
            // must be valid Base64; otherwise Convert.FromBase64String throws FormatException.
            if (userId == 0 || string.IsNullOrEmpty(imagebase64))
            {
                return false;
            }
            byte[] image = Convert.FromBase64String(imagebase64);
            // An empty uid is replaced by a new GUID in the 32-hex-digit "N" format.
            string faceUid = ObjectUtils.IsNullOrEmpty(uid) ? Guid.NewGuid().ToString("N") : uid;
            string sql = "update t_sec_user set FFACEIMG=@FFACEIMG,FFACEUID=@FFACEUID where FUserId=@FUserId";
            List<SqlParam> sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FFACEIMG", KDDbType.Binary, image),
                new SqlParam("@FFACEUID", KDDbType.String, faceUid),
                new SqlParam("@FUserId", KDDbType.Int64, userId)
            };
            DBUtils.Execute(ctx, sql, sqlParams);
            // True means the update statement ran, not that a row changed.
            return true;
        }

        /// <summary>
        /// 更新签章图片
        /// </summary>
        public bool UpdateSignetImage(Context ctx, long userId, byte[] image, string signetpath)
        {
            // Loads the user with a filter on FUserId and saves it through the save service, so
            // the form's save rules apply, unlike the direct SQL of UpdateFaceImage. Returns false
            // when no user matches.
            DynamicObject[] users = ServiceFactory.GetViewService(ctx).Load(ctx, "SEC_User", (List<SelectorItemInfo>)null, OQLFilter.CreateHeadEntityFilter(string.Format("FUserId={0}", userId)));
            if (users == null || users.Count() == 0)
            {
                return false;
            }
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetadata = (FormMetadata)metaDataService.Load(ctx, "SEC_User", true);
            DynamicObject user = users[0];
            user["FSignetPath"] = signetpath;
            user["Fsignet"] = image;
            // Only the first loaded object is changed, and the method returns the save service's
            // IsSuccess flag.
            IOperationResult saveResult = ServiceFactory.GetSaveService(ctx).Save(ctx, formMetadata.BusinessInfo, new DynamicObject[] { user }, (OperateOption)null, "");
            return saveResult.IsSuccess;
        }

        public string SaveSignetToLocal(Context ctx, long userid, byte[] signet, string signetPath)
        {
            try
            {
                // Deletes the image at the previous path first, then saves the new bytes without a
                // target path and returns the path ESignatureUtil chose. A failed save, or any
                // exception, returns the empty string.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(signetPath))
                {
                    ESignatureUtil.DeleteImage(signetPath);
                }
                ESignatureUpdateResult saveResult = ESignatureUtil.SaveImage(userid, signet, null);
                if (saveResult.Success)
                {
                    return saveResult.ImagePath;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("BOS UserManagePlugIn SaveImgInfo", ex.Message, ex);
                return string.Empty;
            }
        }

        public string SaveSignetToTempFilePath(Context ctx, long userid, byte[] signet, string signetPath)
        {
            try
            {
                // Same steps as SaveSignetToLocal, but working on the temporary file area through
                // the TempFile variants of ESignatureUtil.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(signetPath))
                {
                    ESignatureUtil.DeleteTempFileImage(signetPath);
                }
                ESignatureUpdateResult saveResult = ESignatureUtil.SaveImageToTempFilePath(userid, signet, null);
                return saveResult.Success ? saveResult.ImagePath : string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("BOS UserManagePlugIn SaveSignetToTempFilePath", ex.Message, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取签章图片，临时文件不存在时重新生成
        /// </summary>
        public DynamicObject GetSignetImage(Context ctx, long userId)
        {
            // Returns the row holding FSIGNET and FSIGNETPATH, or null when the user does not
            // exist. When both columns have values, the stored path is turned into a temp-file
            // relative path. If that file is missing on disk, it is written again from FSIGNET
            // before the row is returned.
            string sql = "SELECT FSIGNET,FSIGNETPATH FROM T_SEC_USER WHERE FUSERID=@FUSERID";
            SqlParam[] sqlParams = new SqlParam[] { new SqlParam("@FUSERID", KDDbType.Int64, userId) };
            IList<DynamicObject> results = DBUtils.ExecuteObject<DynamicObject>(ctx, sql, null, null, CommandType.Text, sqlParams);
            DynamicObject signet = results.FirstOrDefault();
            if (signet == null)
            {
                return signet;
            }
            string signetPath = Convert.ToString(signet["FSIGNETPATH"]);
            byte[] image = signet["FSIGNET"] as byte[];
            // Rows without a path or without image bytes are returned as they are, with no file
            // work.
            if (string.IsNullOrEmpty(signetPath) || image == null)
            {
                return signet;
            }
            signetPath = ESignatureUtil.GetTempFileRelativePath(signetPath);
            string fullPath = ESignatureUtil.MapTempFilePath(signetPath);
            if (!System.IO.File.Exists(fullPath))
            {
                // The relative path is passed to the save, so the recreated file lands where the
                // stored path points and the row needs no update.
                ESignatureUtil.SaveImageToTempFilePath(userId, image, signetPath);
            }
            return signet;
        }

        /// <summary>
        /// 按用户名或注册账户获取用户
        /// </summary>
        public User GetUser(Context ctx, string username)
        {
            // The format argument is the empty string, so the SQL appends a bare '@' to FMBACCONT.
            // The name is matched against both FName and FUserAccount. With several matches only
            // the first row is returned, and null when there is none.
            string sql = string.Format(@"select FUserID, FName, FDescription, FPrimaryGroup,FMEMO, FPassword,FISLOCK,FUNLOCKTIME,FUSERTYPE as FUserCategory,FEMAIL,
                                 FPWDVALIDDATE,FPWDMODIFYVALIDDATE,FISSYSTEMGEN,FLOGINCOUNT,FERRORCOUNT,FFORBIDSTATUS,FMEMO,FUserAccount,FRegState,FAccessToken,FTokenSecret,FWeiboUserId,FMBACCONT||'@{0}'as FMBACCONT, FPHONE,FDYNAMICPASSWORDID
                                 FROM t_sec_user where FName=@FName or FUserAccount=@FName", "");
            List<EncryptFieldInfo> encryptFields = SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            SqlParam[] sqlParams = new SqlParam[] { new SqlParam("@FName", KDDbType.String, username) };
            // FPHONE is read through the encrypted-field list, and the rows are built with
            // User.UserType so that each one casts to User.
            DynamicObjectCollection users = DBExtendUtils.ExecuteDynamicObject(ctx, sql, encryptFields, User.UserType, null, CommandType.Text, sqlParams);
            foreach (DynamicObject user in users)
            {
                return (User)user;
            }
            return null;
        }

        /// <summary>
        /// 按用户名或注册账户批量获取用户
        /// </summary>
        public List<User> GetUserList(Context ctx, List<string> username)
        {
            List<User> users = new List<User>();
            // An empty name list returns an empty list without a query.
            if (username.Count == 0)
            {
                return users;
            }
            string cardinalitySql = StringUtils.GetSqlWithCardinality(username.Distinct().Count(), "@FName", 2, false);
            string sql = string.Format(@"select FUserID, FName, FDescription, FPrimaryGroup,FMEMO, FPassword,FISLOCK,FUNLOCKTIME,FUSERTYPE as FUserCategory,FEMAIL,
                                 FPWDVALIDDATE,FPWDMODIFYVALIDDATE,FISSYSTEMGEN,FLOGINCOUNT,FERRORCOUNT,FFORBIDSTATUS,FMEMO,FUserAccount,FRegState,FAccessToken,FTokenSecret,FWeiboUserId,FMBACCONT||'@{0}'as FMBACCONT, FPHONE,FDYNAMICPASSWORDID
                                 FROM t_sec_user where  EXISTS ({1}  WHERE b.FID=FName or  b.FID=FUserAccount )", "", cardinalitySql);
            // Names go out as a distinct table parameter. EXISTS returns each user once, even when
            // it matches by both name and account. Unlike GetUser, no encrypted-field list is
            // passed.
            DynamicObjectCollection results = DBUtils.ExecuteDynamicObject(ctx, sql, User.UserType, null, CommandType.Text,
                new SqlParam[] { new SqlParam("@FName", KDDbType.String, username.Distinct().ToArray()) });
            foreach (DynamicObject result in results)
            {
                users.Add((User)result);
            }
            return users;
        }

        /// <summary>
        /// 反激活用户，返回原有通行证的用户ID
        /// </summary>
        public long[] ReverseActivation(Context ctx, long[] ids)
        {
            // Undoes passport activation for the given users. It returns the subset that had a
            // T_SEC_USERPASSPORT row before the change. The ids are joined into the SQL text.
            List<long> userIds = new List<long>();
            string sql = "select FUSERID from T_SEC_USERPASSPORT where FUSERID in ({0})";
            sql = string.Format(sql, string.Join<long>(",", ids));
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    userIds.Add(long.Parse(DBReaderUtils.GetString(reader, "FUSERID")));
                }
            }
            // The three statements run in one call, and their order matters. Activation rows are
            // found through FKDPASSPORTID, so they must be deleted before the update sets that
            // column to null. FISREGISTER goes back to '0', the value ActivateKdPassport replaces
            // with '1'.
            sql = @"
delete T_SEC_USERPASSPORTACTIVATE where FPASSPORTID in (select FKDPASSPORTID from T_SEC_USER where FUSERID in ({0}));
delete T_SEC_USERPASSPORT where FUSERID in ({0});
update T_SEC_USER set FKDPASSPORTID=null,FISREGISTER='0' where FUSERID in ({0});";
            sql = string.Format(sql, string.Join<long>(",", ids));
            DBUtils.Execute(ctx, sql);
            return userIds.ToArray();
        }

        /// <summary>
        /// 重置注册用户许可信息
        /// </summary>
        public ResultInfo ResetUserLicInfo(Context ctx, string productInstanceID)
        {
            // Builds the licence's registered-user list from local data: enabled users other than
            // 16394 that have a licence group. The passport comes from T_SEC_USERPASSPORT through
            // the LEFT JOIN, not from T_SEC_USER.FKDPASSPORTID.
            string sql = "select U.FUSERID,U.FNAME,U.FKDPASSPORTID,P.FPASSPORTID,U.FPHONE,U.FEMAIL,U.FUSERACCOUNT,U.FAPPGROUP from T_SEC_USER U Left JOIN T_SEC_USERPASSPORT P ON U.FUSERID=P.FUSERID where U.FUSERID!=16394 and FAPPGROUP is not null and FFORBIDSTATUS='A'";
            List<RegUserInfo> regUsers = new List<RegUserInfo>();
            List<EncryptFieldInfo> encryptFields = SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, sql, null, encryptFields))
            {
                while (reader.Read())
                {
                    RegUserInfo user = new RegUserInfo();
                    user.UserID = long.Parse(DBReaderUtils.GetString(reader, "FUSERID"));
                    user.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    user.KDPassportId = DBReaderUtils.GetString(reader, "FPASSPORTID").Trim();
                    user.Phone = StringUtils.GetFirstString(new List<string> { DBReaderUtils.GetString(reader, "FPHONE"), DBReaderUtils.GetString(reader, "FEMAIL") });
                    user.UserAccount = DBReaderUtils.GetString(reader, "FUSERACCOUNT");
                    user.ApplicationGroup = DBReaderUtils.GetString(reader, "FAPPGROUP").Trim();
                    regUsers.Add(user);
                }
            }
            // RegUserHelper converts the rows for this product instance. Each converted user is
            // then stamped with the current data-centre id.
            List<LoggedOnUserInfo> loggedOnUsers = RegUserHelper.GetRegUsers(regUsers, productInstanceID, "K3Cloud_ERP").ToList();
            foreach (LoggedOnUserInfo user in loggedOnUsers)
            {
                user.DataCenterID = ctx.DBId;
            }
            // The whole list goes to the licence management site, and its result is returned
            // unchanged.
            ProductModelManagerProxy proxy = new ProductModelManagerProxy();
            proxy.HostURL = KDConfiguration.Current.LicManagementSiteUrl;
            return proxy.ResetRegisterUser(ctx, ctx.DBId, loggedOnUsers, "");
        }

        /// <summary>
        /// 刷新用户许可
        /// </summary>
        public void ResetUserLic(Context ctx, string productInstanceID)
        {
            // Pushes the local registered users to the licence site. Only if the site accepts them
            // is the product model reloaded with SyncKDProduct. A failure is logged at Info level
            // and leaves the model as it was.
            ResultInfo result = ResetUserLicInfo(ctx, productInstanceID);
            if (!result.Successful)
            {
                Logger.Info("BOS", "ResetRegisterUser Error");
                Logger.Info("BOS", result.Message);
                return;
            }
            ProductModelContainerFactory.TryGetCurrent(ctx).SyncKDProduct(ctx);
            Logger.Info("BOS", ResManager.LoadKDString("刷新用户许可成功！", "002014030032782", SubSystemType.BOS));
        }

        /// <summary>
        /// 按系统用户的通行证刷新用户许可
        /// </summary>
        public void ResetUserLicPassPortID(Context ctx, string productInstanceID)
        {
            // Sends the licence's own registered-user list back with corrected passport ids. Local
            // candidates are enabled, grouped users that have a passport id, each keyed by its
            // phone or, when that is empty, its email.
            KDProduct kdProduct = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
            ReadOnlyCollection<LoggedOnUserInfo> licRegUsers = kdProduct.RegUsers;
            string sql = "select FKDPASSPORTID,FPHONE,FEMAIL from T_SEC_USER U where U.FUSERID!=16394 and FAPPGROUP is not null and FFORBIDSTATUS='A' and FKDPASSPORTID is not null ";
            List<RegUserInfo> regUsers = new List<RegUserInfo>();
            List<EncryptFieldInfo> encryptFields = SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, sql, new List<SqlParam>(), encryptFields))
            {
                while (reader.Read())
                {
                    RegUserInfo user = new RegUserInfo();
                    user.KDPassportId = DBReaderUtils.GetString(reader, "FKDPASSPORTID").Trim();
                    user.Phone = StringUtils.GetFirstString(new List<string> { DBReaderUtils.GetString(reader, "FPHONE"), DBReaderUtils.GetString(reader, "FEMAIL") });
                    regUsers.Add(user);
                }
            }
            List<LoggedOnUserInfo> loggedOnUsers = new List<LoggedOnUserInfo>();
            foreach (LoggedOnUserInfo item in licRegUsers)
            {
                // A licence user takes the passport of the first local user with the same contact
                // and a different passport. Example: licence user with contact X and P1 plus local
                // user with contact X and P2 results in P2 being sent. The objects belong to
                // kdProduct.RegUsers and are changed in place, so the loaded model shows the new
                // ids too.
                RegUserInfo matchUser = regUsers.FirstOrDefault(a => a.Phone == item.Phone && a.KDPassportId != item.KDPassportId);
                if (matchUser != null)
                {
                    item.KDPassportId = matchUser.KDPassportId;
                }
                // Every licence user is sent, changed or not, so the site receives the full list.
                loggedOnUsers.Add(item);
            }
            ProductModelManagerProxy proxy = new ProductModelManagerProxy();
            proxy.HostURL = KDConfiguration.Current.LicManagementSiteUrl;
            // Failure handling and product sync are the same as in the single-argument
            // ResetUserLic.
            ResultInfo result = proxy.ResetRegisterUser(ctx, ctx.DBId, loggedOnUsers, "");
            if (!result.Successful)
            {
                Logger.Info("BOS", "ResetRegisterUser Error");
                Logger.Info("BOS", result.Message);
                return;
            }
            ProductModelContainerFactory.TryGetCurrent(ctx).SyncKDProduct(ctx);
            Logger.Info("BOS", ResManager.LoadKDString("刷新用户许可成功！", "002014030032782", SubSystemType.BOS));
        }

        /// <summary>
        /// 更新当前用户的注册账户
        /// </summary>
        public bool UpdateUserAccount(Context ctx, string userAccount)
        {
            // Updates the registered account of the user in ctx only, and returns true when at
            // least one row changed.
            string sql = "update T_SEC_USER set FUSERACCOUNT=@FUSERACCOUNT where FUSERID=@FUSERID";
            List<SqlParam> sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FUSERACCOUNT", KDDbType.String, userAccount),
                new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId)
            };
            int count = DBUtils.Execute(ctx, sql, sqlParams);
            return count > 0;
        }

        /// <summary>
        /// Returns the empty string when the user does not exist; with several rows, the last one
        /// read wins.
        /// </summary>
        public string GetUserAccount(Context ctx, long userid)
        {
            string userAccount = string.Empty;
            string sql = "SELECT FUSERACCOUNT from T_SEC_USER WHERE FUSERID=@FUSERID";
            SqlParam userParam = new SqlParam("@FUSERID", KDDbType.Int64, userid);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, userParam))
            {
                while (reader.Read())
                {
                    userAccount = DBReaderUtils.GetString(reader, "FUSERACCOUNT");
                }
            }
            return userAccount;
        }

        /// <summary>
        /// 获取员工与用户联动配置
        /// </summary>
        public StaffUserConfig GetStaffUserConfig(Context ctx)
        {
            // Reads the staff-to-user linkage switches from the SEC_User parameter object. If the
            // user form metadata cannot be loaded, add and forbid are set to false and the other
            // two keep their StaffUserConfig defaults.
            StaffUserConfig config = new StaffUserConfig();
            string fAddStaffToAddUser = "FAddStaffToAddUser";
            string fForbidStaffToForbidUser = "FForbidStaffToForbidUser";
            string fUpdateStaffToUpdateUser = "FUpdateStaffToUpdateUser";
            string fUnForbidStaffToUnForbidUser = "FUnForbidStaffToUnForbidUser";
            IUserParameterService parameterService = ServiceFactory.GetService<IUserParameterService>(ctx);
            FormMetadata formMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User", true) as FormMetadata;
            if (formMetadata == null)
            {
                config.addUser = false;
                config.forbiddenUser = false;
                return config;
            }
            // The parameter form id comes from the user form, and the values are loaded for
            // FormConst.AdministratorID, so every caller sees the administrator's settings.
            string parameterFormId = formMetadata.BusinessInfo.GetForm().ParameterObjectId;
            FormMetadata parameterMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, parameterFormId, true) as FormMetadata;
            DynamicObject dynamic = parameterService.Load(ctx, parameterMetadata.BusinessInfo, FormConst.AdministratorID, "SEC_User", "UserParameter");
            bool isAddUser;
            // Each switch is applied only when the property exists, is non-null and parses as a
            // boolean; otherwise the field keeps its default. Example: a stored "True" gives true,
            // while an unparsable text leaves the field unchanged.
            if (dynamic.DynamicObjectType.Properties.Contains(fAddStaffToAddUser) && dynamic[fAddStaffToAddUser] != null && bool.TryParse(dynamic[fAddStaffToAddUser].ToString(), out isAddUser))
            {
                config.addUser = isAddUser;
            }
            bool isForbiddenUser;
            if (dynamic.DynamicObjectType.Properties.Contains(fForbidStaffToForbidUser) && dynamic[fForbidStaffToForbidUser] != null && bool.TryParse(dynamic[fForbidStaffToForbidUser].ToString(), out isForbiddenUser))
            {
                config.forbiddenUser = isForbiddenUser;
            }
            bool isUpdateUser;
            if (dynamic.DynamicObjectType.Properties.Contains(fUpdateStaffToUpdateUser) && dynamic[fUpdateStaffToUpdateUser] != null && bool.TryParse(dynamic[fUpdateStaffToUpdateUser].ToString(), out isUpdateUser))
            {
                config.updateUser = isUpdateUser;
            }
            bool isUnForbiddenUser;
            if (dynamic.DynamicObjectType.Properties.Contains(fUnForbidStaffToUnForbidUser) && dynamic[fUnForbidStaffToUnForbidUser] != null && bool.TryParse(dynamic[fUnForbidStaffToUnForbidUser].ToString(), out isUnForbiddenUser))
            {
                config.unForbiddenUser = isUnForbiddenUser;
            }
            return config;
        }

        /// <summary>
        /// 写员工与用户联动日志
        /// </summary>
        public void WriteStaffUserLog(Context ctx, StaffUserLog logObject)
        {
            // A null log object is ignored. Insert failures are logged at Info level and
            // swallowed, so the caller never sees an exception from here.
            if (logObject == null)
            {
                return;
            }
            try
            {
                string sql = @"insert into T_SEC_USERSTAFFLOG (FID,FUSERID,FNAME,FSTATUS,FDESCRIPTION,FDATETIME) 
                values(@FID,@FUSERID,@FNAME,@FSTATUS,@FDESCRIPTION,@FDATETIME)";
                // The row id is a sequential GUID with its dashes removed. Status is "1" for
                // success and "0" otherwise. The timestamp is the server's current time.
                DBUtils.Execute(ctx, sql, new List<SqlParam>
                {
                    new SqlParam("@FID", KDDbType.AnsiString, SequentialGuid.NewGuid().ToString().Replace("-", string.Empty)),
                    new SqlParam("@FUSERID", KDDbType.Int64, logObject.UserId),
                    new SqlParam("@FNAME", KDDbType.AnsiString, logObject.Environment),
                    new SqlParam("@FSTATUS", KDDbType.AnsiString, logObject.IsSucess ? "1" : "0"),
                    new SqlParam("@FDESCRIPTION", KDDbType.AnsiString, logObject.Description),
                    new SqlParam("@FDATETIME", KDDbType.DateTime, DateTime.Now)
                });
            }
            catch (Exception ex)
            {
                Logger.Info("BOS WriteStaffUserLog Error:", ex.Message);
            }
        }

        /// <summary>
        /// 通过用户ID获取邮箱信息
        /// </summary>
        public List<MailInfo> GetUserEmailsById(Context ctx, List<string> UserIds)
        {
            // Same shape as GetUsePhoneById, but for emails. FEMAIL is read without an
            // encrypted-field list, and the id is parsed with long.Parse.
            string cardinalitySql = StringUtils.GetSqlWithCardinality(UserIds.Distinct().Count(), "@FUSERID", 1, false);
            List<MailInfo> mailInfos = new List<MailInfo>();
            if (UserIds.Count() > 0)
            {
                string sql = "SELECT FUSERID,FEMAIL,FNAME FROM T_SEC_USER WHERE EXISTS (" + cardinalitySql + " WHERE b.FID=FUSERID)";
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FUSERID", KDDbType.udt_inttable, UserIds.Distinct().ToArray())))
                {
                    while (reader.Read())
                    {
                        MailInfo mailInfo = new MailInfo(long.Parse(DBReaderUtils.GetString(reader, "FUSERID")), ObjectUtils.GetString(reader.GetValue(1)), ObjectUtils.GetString(reader.GetValue(2)));
                        mailInfos.Add(mailInfo);
                    }
                    reader.Close();
                }
            }
            return mailInfos;
        }

        /// <summary>
        /// 按许可中的注册用户更新用户许可分组
        /// </summary>
        public ResultInfo UpdateDBUserInfo(Context ctx)
        {
            // Aligns local licence groups with the licence. For each inner user, a licence user
            // with the same name and a different group supplies its group. If no product model is
            // loaded, the method stops with an error message before any change.
            ResultInfo result = new ResultInfo();
            List<RegUserInfo> innerUsers = GetInnerUsers(ctx);
            KDProduct kdProduct = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
            if (kdProduct == null)
            {
                result.Successful = false;
                result.Message = "kdProduct is null !";
                return result;
            }
            List<RegUserInfo> changedUsers = new List<RegUserInfo>();
            foreach (RegUserInfo item in innerUsers)
            {
                LoggedOnUserInfo licUser = kdProduct.RegUsers.FirstOrDefault(a => a.UserName == item.UserName && a.ApplicationGroup != item.ApplicationGroup);
                if (licUser != null)
                {
                    item.ApplicationGroup = licUser.ApplicationGroup;
                    changedUsers.Add(item);
                }
            }
            if (changedUsers.Count > 0)
            {
                // The update goes through the service factory's user service rather than calling
                // this instance directly.
                result = ServiceFactory.GetUserService(ctx).UpdateUserGroup(ctx, changedUsers);
            }
            // The system time in ticks is saved as the UserGroupInfoTimeStamp parameter under the
            // administrator id on every run, even when no group changed.
            long timeStamp = ServiceFactory.GetTimeService(ctx).GetSystemDateTime(ctx).Ticks;
            ServiceFactory.GetUserParameterService(ctx).Save(ctx, "UserGroupInfoTimeStamp", FormConst.AdministratorID, timeStamp.ToString(), "", true);
            return result;
        }

        /// <summary>
        /// 加密已有的手机号
        /// </summary>
        public ResultInfo SetPhoneEntry(Context ctx)
        {
            // Rewrites the existing phone numbers of four tables in one batch: T_SEC_USER,
            // T_SEC_XTuserMap, T_BAS_SMSSENDINFO and T_BAS_SMSSENDLOG. Every row found gets its
            // encrypted value and SHA-256 hash. Errors are returned in the result instead of being
            // thrown.
            ResultInfo result = new ResultInfo(string.Empty, true);
            try
            {
                List<SqlObject> sqlObjects = new List<SqlObject>();
                foreach (KeyValuePair<long, string> item in SetUserPhoneEncry(ctx))
                {
                    sqlObjects.Add(CreatePhoneEncryptSqlObject(ctx, "T_SEC_USER", "FUSERID", item));
                }
                foreach (KeyValuePair<long, string> item in SetXTUserPhoneEncry(ctx))
                {
                    sqlObjects.Add(CreatePhoneEncryptSqlObject(ctx, "T_SEC_XTuserMap", "FID", item));
                }
                foreach (KeyValuePair<long, string> item in SetSMSPhoneEncry(ctx))
                {
                    sqlObjects.Add(CreatePhoneEncryptSqlObject(ctx, "T_BAS_SMSSENDINFO", "FID", item));
                }
                foreach (KeyValuePair<long, string> item in SetSMSErrorPhoneEncry(ctx))
                {
                    sqlObjects.Add(CreatePhoneEncryptSqlObject(ctx, "T_BAS_SMSSENDLOG", "FID", item));
                }
                if (sqlObjects.Count > 0)
                {
                    // After the batch, the field-encryption caches for the four form and table
                    // pairs are cleared. When no row was found, nothing is executed or cleared.
                    DBUtils.ExecuteBatch(ctx, sqlObjects);
                    FieldEncryptionHelper.ClearCacheByEncrypt(ctx, "SEC_XTUser", "T_SEC_XTUSERMAP");
                    FieldEncryptionHelper.ClearCacheByEncrypt(ctx, "SEC_User", "T_SEC_USER");
                    FieldEncryptionHelper.ClearCacheByEncrypt(ctx, "BAS_SMSSENDINFO", "T_BAS_SMSSENDINFO");
                    FieldEncryptionHelper.ClearCacheByEncrypt(ctx, "BAS_SMSSENDLOG", "T_BAS_SMSSENDLOG");
                }
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Builds one UPDATE for a single row. FPHONE receives the output of
        /// FieldEncryptionHelper.Encryption, and FPHONE_SHA the SHA-256 of the plain phone, which
        /// matches the hash GetUserIdByPhone uses when encryption is on. The table and key column
        /// names are formatted into the SQL, and the key is bound as Int64.
        /// </summary>
        private SqlObject CreatePhoneEncryptSqlObject(Context ctx, string tableName, string keyFieldName, KeyValuePair<long, string> phoneInfo)
        {
            string encryptPhone = ObjectUtils.GetString(new FieldEncryptionHelper(ctx).Encryption(phoneInfo.Value, true));
            string phoneSha = AesEncrypUtils.GetSha256Hash(phoneInfo.Value);
            string sql = string.Format("UPDATE {0} SET FPHONE=@FPHONE,FPHONE_SHA=@FPHONE_SHA WHERE {1}=@FKEYID ", tableName, keyFieldName);
            List<SqlParam> sqlParams = new List<SqlParam>
            {
                new SqlParam("@FPHONE", KDDbType.AnsiString, encryptPhone),
                new SqlParam("@FPHONE_SHA", KDDbType.AnsiString, phoneSha),
                new SqlParam("@FKEYID", KDDbType.Int64, phoneInfo.Key)
            };
            return new SqlObject(sql, sqlParams);
        }

        /// <summary>
        /// Reads only the current phones; the rewrite itself is built by
        /// CreatePhoneEncryptSqlObject, as it is for the three readers below.
        /// </summary>
        private Dictionary<long, string> SetUserPhoneEncry(Context ctx)
        {
            return ReadPhones(ctx, "SELECT FUSERID, FPHONE FROM T_SEC_USER", "FUSERID");
        }

        public Dictionary<long, string> SetXTUserPhoneEncry(Context ctx)
        {
            return ReadPhones(ctx, "SELECT FID, FPHONE FROM T_SEC_XTUSERMAP", "FID");
        }

        public Dictionary<long, string> SetSMSPhoneEncry(Context ctx)
        {
            return ReadPhones(ctx, "SELECT FID, FPHONE FROM T_BAS_SMSSENDINFO", "FID");
        }

        public Dictionary<long, string> SetSMSErrorPhoneEncry(Context ctx)
        {
            return ReadPhones(ctx, "SELECT FID, FPHONE FROM T_BAS_SMSSENDLOG", "FID");
        }

        /// <summary>
        /// Reads key and phone pairs from a two-column query, parsing keys with long.Parse.
        /// </summary>
        private Dictionary<long, string> ReadPhones(Context ctx, string sql, string keyFieldName)
        {
            Dictionary<long, string> phones = new Dictionary<long, string>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    long key = long.Parse(DBReaderUtils.GetString(reader, keyFieldName));
                    string phone = DBReaderUtils.GetString(reader, "FPHONE");
                    // When a key repeats, the first phone read is kept and later ones are dropped.
                    if (!phones.ContainsKey(key))
                    {
                        phones.Add(key, phone);
                    }
                }
            }
            return phones;
        }

        #region 注册用户同步
        // 上传注册用户操作
        private string _postRegUserOperation = ResManager.LoadKDString("上传注册用户", "002014030030659", SubSystemType.BOS);
        // 错误
        private string _errorFlag = ResManager.LoadKDString("失败", "002011030004996", SubSystemType.BOS);
        // 成功
        private string _successFlag = ResManager.LoadKDString("成功", "002011030004993", SubSystemType.BOS);
        // 导入注册用户操作
        private string _importRegUserOperation = ResManager.LoadKDString("导入注册用户", "002014030030660", SubSystemType.BOS);

        /// <summary>
        /// 通过UserIds同步许可与用户.
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public ImportRegUserResult RegUserSyncByUserIds(Context ctx, long[] userIds)
        {
            // 导入注册用户
            ImportRegUserResult result = null;

            // Runs a full registered-user sync. It uploads the chosen users to every licence
            // package, then imports the licence's users back, then queues a licence refresh. The
            // refresh is queued whatever happened before it, using the container captured here.
            var container = ProductModelContainerFactory.TryGetCurrent(ctx);
            try
            {
                PostRegUserResult postRegUserResult = new PostRegUserResult();
                try
                {
                    // With no ids the upload is skipped, and only the import runs.
                    if (userIds != null && userIds.Length > 0)
                    {
                        List<RegUserInfo> regUsers = GeRegUserInfo(ctx, userIds);
                        // 上传注册用户
                        foreach (var item in container.KDProduct.ProductLicIds)
                        {
                            // Each entry supplies the package id as Key and the product instance
                            // code as Value. postRegUserResult keeps only the result of the last
                            // package posted.
                            postRegUserResult = PostRegUser(ctx, item.Value, regUsers, item.Key);
                        }
                    }
                    // 导入注册用户
                    result = ImportRegUser(ctx);
                    // The upload outcome is attached to the import result so the caller gets both
                    // in one object.
                    result.PostRegUserResult = postRegUserResult;
                }
                catch (Exception ex)
                {
                    // An exception during upload or import is written to the sync log as one
                    // upload error. result keeps whatever it held before the exception.
                    int _postRegUserErrorCount = 0;
                    SaveRegUserLog(ctx, _postRegUserOperation, string.Empty, _errorFlag, ResManager.LoadKDString("未知异常：", "002014030030665", SubSystemType.BOS) + ex.Message, ref _postRegUserErrorCount);
                    postRegUserResult.PostRegUserErrorCount = _postRegUserErrorCount;
                    Logger.Error("RegisteredUserListPlugIn", ex.Message, ex);
                }
            }
            catch (Exception e)
            {
                // Reached only when the inner handler itself throws; the caller then gets a
                // PostRegUserError result with that message.
                result = new ImportRegUserResult();
                result.ErrorCode = RegUserErrorCode.PostRegUserError;
                result.ErrorMsg = e.Message;
                Logger.Error("BOS RegUserSyncByUserIds Error:", e.Message, e);
            }

            // 刷新许可
            KDThread.MainWorker.QuequeTask(ctx, () =>
            {
                // The refresh runs on KDThread.MainWorker with no completion callback, so it may
                // finish after this method has returned.
                PublicRefreshLic(ctx, container);
            }, (Action<KDThread.AsynResult>)null);
            return result;
        }

        /// <summary>
        /// 刷新Relview
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="container"></param>
        private void PublicRefreshLic(Context ctx, ProductModelContainer container)
        {

            // A refresh happens only under licence policy V2 with a known product instance id;
            // otherwise the method does nothing.
            bool isEnableLicPolicyV2 = container.KDProduct.IsRegisterUserControlPolicyV2 && !string.IsNullOrEmpty(container.KDProduct.K3CloudProductInstanceID);
            if (isEnableLicPolicyV2)
            {
                // 通过实例编码读取到注册用户数据
                var licInfoResult = CloudErpLicHelper.GetGroupMember(container.KDProduct.K3CloudProductInstanceID);

                List<LoggedOnUserInfo> users = new List<LoggedOnUserInfo>();
                if (licInfoResult.Successful)
                {
                    // Members fetched from the cloud are converted to LoggedOnUserInfo and
                    // compared with the product model's current registered users.
                    users = RegUserHelper.GetRegUsers(licInfoResult.Result, container.KDProduct.K3CloudProductInstanceID, "K3Cloud_ERP").ToList();
                    var licRegUsers = container.KDProduct.RegUsers;
                    ResetUserLic(ctx, users, licRegUsers, container.KDProduct.K3CloudProductInstanceID);

                    // The product model is reloaded after the comparison whether or not
                    // ResetUserLic sent anything. A failed cloud fetch is only logged.
                    container.SyncKDProduct(ctx);
                }
                else
                {
                    string logInfo = string.Format("从云平台获取注册用户失败，失败原因：{0}", licInfoResult.Message);
                    Logger.Info("BOS PublicRefreshLic", logInfo);
                }

            }

        }

        /// <summary>
        /// 刷新关联视图注册用户
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="regUsers">当前可用的用户信息</param>
        /// <param name="licRegUsers">关联试图当前注册用户信息</param>
        /// <param name="K3CloudProductInstanceID"></param>
        public void ResetUserLic(Context ctx, List<LoggedOnUserInfo> regUsers, ReadOnlyCollection<LoggedOnUserInfo> licRegUsers, string K3CloudProductInstanceID)
        {
            try
            {
                List<LoggedOnUserInfo> updateUsers = new List<LoggedOnUserInfo>();
                List<LoggedOnUserInfo> updateLicUsers = new List<LoggedOnUserInfo>();
                // isRefresh is true when the counts differ. updateUsers holds cloud users whose
                // phone appears in the licence with another passport. updateLicUsers holds cloud
                // users whose phone is missing from the licence. Example: cloud A (phone 1, P1)
                // and B (phone 2, P2) against licence A (phone 1, P9) give counts 2 versus 1,
                // updateUsers [A] and updateLicUsers [B].
                bool isRefresh = !(regUsers.Count == licRegUsers.Count);

                updateUsers = regUsers.Where(u => licRegUsers.Exists(l => l.Phone == u.Phone && l.KDPassportId != u.KDPassportId)).ToList();
                updateLicUsers = regUsers.Where(u => !licRegUsers.Exists(l => l.Phone == u.Phone)).ToList();
                // 刷新有效用户
                if (isRefresh || updateUsers.Count > 0 || updateLicUsers.Count > 0)
                {
                    // Local passport links are fixed first, so the ResetUserLic call below reads
                    // corrected T_SEC_USERPASSPORT rows when it builds the list for the site.
                    if (updateLicUsers.Count > 0)
                    {
                        Kingdee.BOS.Contracts.ServiceFactory.GetUserService(ctx).UpdateUserPassportId(ctx, updateLicUsers);
                    }

                    if (updateUsers.Count > 0)
                    {
                        Kingdee.BOS.Contracts.ServiceFactory.GetUserService(ctx).UpdateUserPassportId(ctx, updateUsers);
                    }
                    Kingdee.BOS.Contracts.ServiceFactory.GetUserService(ctx).ResetUserLic(ctx, K3CloudProductInstanceID);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and not rethrown.
                Logger.Error("BOS ResetUserLic", ex.Message, ex);
            }
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public List<RegUserInfo> GeRegUserInfo(Context ctx, long[] userIds = null)
        {
            // 注册信息用户
            List<RegUserInfo> regUsers = new List<RegUserInfo>();

            // Reads users other than 16394 with their passport data, in ascending id order. When
            // ids are given, the set narrows to those ids and to users with the contact that
            // GetPhoneAndEmailFilterSql requires. With no ids, every user is read and no contact
            // filter applies.
            List<SqlParam> dynamicParams = null;
            // SQL参数
            string query = @"select U.FUSERID,U.FNAME,U.FKDPASSPORTID,P.FPASSPORTID,U.FPHONE,U.FUSERACCOUNT,U.FAPPGROUP,U.FFORBIDSTATUS,U.FEMAIL,U.FSEX,U.FUSERTYPE 
                            from T_SEC_USER U Left JOIN T_SEC_USERPASSPORT P ON U.FUSERID=P.FUSERID where U.FUSERID!=16394 ";
            if (userIds != null && userIds.Count() > 0)
            {
                string sql = StringUtils.GetSqlWithCardinality(userIds.Distinct().Count(), "@FUSERID", 1, false);
                query += GetPhoneAndEmailFilterSql(ctx);
                query += " and EXISTS (" + sql + " WHERE b.FID=U.FUSERID) ";
                dynamicParams = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.udt_inttable, userIds.Distinct().ToArray()) };
            }

            // 用户ID排序
            query += " order by U.FUSERID asc ";

            List<EncryptFieldInfo> encryptFields = SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            using (var reader = DBExtendUtils.ExecuteReader(ctx, query, dynamicParams, encryptFields))
            {
                while (reader.Read())
                {
                    RegUserInfo user = new RegUserInfo();
                    // A non-numeric id leaves UserID at 0.
                    long.TryParse(DBReaderUtils.GetString(reader, "FUSERID"), out long userId);
                    user.UserID = userId;
                    user.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    // Two passport fields are kept apart. KDPassportId is
                    // T_SEC_USERPASSPORT.FPASSPORTID from the join, while UserPassportId is
                    // T_SEC_USER.FKDPASSPORTID. SaveRegUserPassport compares the first and the
                    // LoggedOnUserInfo overload of UpdateUserPassportId compares the second.
                    user.KDPassportId = DBReaderUtils.GetString(reader, "FPASSPORTID");
                    user.Phone = DBReaderUtils.GetString(reader, "FPHONE");
                    // Phone and email are trimmed, and whitespace-only values become empty, so the
                    // equality tests in ImportRegUser compare normalized text.
                    user.Phone = string.IsNullOrWhiteSpace(user.Phone) ? string.Empty : user.Phone.Trim();
                    user.UserAccount = DBReaderUtils.GetString(reader, "FUSERACCOUNT");
                    user.ApplicationGroup = DBReaderUtils.GetString(reader, "FAPPGROUP");
                    user.ForbidStatus = DBReaderUtils.GetString(reader, "FFORBIDSTATUS");
                    user.UserPassportId = DBReaderUtils.GetString(reader, "FKDPASSPORTID");
                    user.Email = DBReaderUtils.GetString(reader, "FEMAIL");
                    user.Email = string.IsNullOrWhiteSpace(user.Email) ? string.Empty : user.Email.Trim();
                    user.Sex = DBReaderUtils.GetString(reader, "FSEX");
                    user.UserType = DBReaderUtils.GetString(reader, "FUSERTYPE");
                    regUsers.Add(user);
                }
            }
            return regUsers;
        }

        /// <summary>
        /// Returns a filter fragment chosen by the activation type that the cloud service reports
        /// for the current product instance. The email type requires FEMAIL, email-or-phone
        /// requires either one, and every other case, including a failed lookup, requires FPHONE. A
        /// column counts as filled when it is not null and not a single space.
        /// </summary>
        private string GetPhoneAndEmailFilterSql(Context ctx)
        {
            // 验证手机号码不为空
            string query = " and FPHONE is not null and FPHONE!=' '";

            // 获取云平台账户提交内容中的激活账号类型
            Kingdee.BOS.BusinessEntity.ResultInfo<int> result = Kingdee.BOS.Contracts.ServiceFactory.GetService<IKingdeeCloudService>(ctx).GetRegUserActivateType(ctx, ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct.K3CloudProductInstanceID);

            // 没有获取到配置信息
            if (!result.Successful)
            {

                return query;
            }

            // 账号激活类型-邮箱
            if (result.Result == (int)ActivateType.Emial)
            {
                return " and FEMAIL is not null and FEMAIL!=' '";
            }
            // 账号激活类型-邮箱+手机
            else if (result.Result == (int)ActivateType.EmialOrPhone)
            {
                return " and ((FEMAIL is not null and FEMAIL!=' ') or (FPHONE is not null and FPHONE!=' '))";
            }

            return query;
        }

        /// <summary>
        /// 上传注册用户.
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="productInstanceID"></param>
        /// <param name="regUsers"></param>
        /// <param name="packageId"></param>
        /// <returns></returns>
        private PostRegUserResult PostRegUser(Context ctx, string productInstanceID, List<RegUserInfo> regUsers, string packageId)
        {
            // Uploads members to the cloud member-sync endpoint batch by batch and returns a
            // summary. The URL carries the configured open-API base, the client id and secret
            // constants, and the product instance code. The counter passed by ref to
            // SaveRegUserLog and CheckSyncStateResult adds up failures across all batches.
            int _postRegUserErrorCount = 0;
            // 上传注册用户结果
            PostRegUserResult RetPost = new PostRegUserResult();
            // 请求地址
            string getAccessTokenUrl = string.Format("{0}kdproduct/prod_instance/member/sync?client_id={1}&client_secret={2}&prod_inst_code={3}",
                                               KDConfiguration.Current.MCloudOpenAPI,
                                                    RegUserClientId, RegUserClientSecret, productInstanceID);
            //转换member
            var members = ConvertToRegMember(ctx, regUsers, packageId);

            //每次同步100个用户
            var number = 100;
            // The loop runs Count/100 + 1 times and skips an empty tail. Example: 250 members give
            // i = 0, 1, 2 with batches of 100, 100 and 50. 200 members also give three passes, the
            // last one empty and skipped.
            for (int i = 0, n = (members.Count / number); i <= n; i++)
            {
                //这次同步的用户范围Skip(i * number).Take(number)
                var part = members.Skip(i * number).Take(number).ToList();
                if (part.Count == 0)
                    continue;


                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                var serializer = new JavaScriptSerializer();

                // Each batch is serialized to JSON and posted as the form field "data" with a
                // 30000 ms timeout.
                var jsonStr = serializer.Serialize(part);

                dictionary.Add("data", jsonStr);
                SyncOperationResult syncUserResult = null;
                string resultMsg = string.Empty;
                try
                {

                    resultMsg = KDHttpUtility.Post.PostGetString(getAccessTokenUrl, dictionary, null, null, 30000);
                }
                catch (Exception ex)
                {
                    // A failed request, an unreadable reply or a nonzero errcode ends the whole
                    // upload at once: later batches are not sent and the summary log is not
                    // written.
                    Logger.Error("RegisteredUserListPlugIn.PostRegUser", ex.Message, ex);
                    var errMsg = string.Format(ResManager.LoadKDString("上传注册用户失败！可能原因：ERP服务器不能访问金蝶云服务，建议：开通服务器与金蝶云服务器（cloud.example）的连接！详细错误：{0} ", "002014000006740", SubSystemType.BOS), ex.Message);
                    RetPost.ErrorCode = RegUserErrorCode.PostRegUserRequestError;
                    RetPost.ErrorMsg = errMsg;
                    SaveRegUserLog(ctx, _postRegUserOperation, string.Empty, _errorFlag, errMsg, ref _postRegUserErrorCount);
                    // 返回
                    return RetPost;
                }
                try
                {
                    syncUserResult = serializer.Deserialize<SyncOperationResult>(resultMsg);
                }
                catch (Exception ex)
                {
                    Logger.Error("RegisteredUserListPlugIn.PostRegUser.Deserialize", ex.Message + " resultMsg:" + resultMsg, ex);
                    var errMsg = string.Format(ResManager.LoadKDString("解析上传注册用户接口返回值错误，接口返回值：{0}", "002014030030654", SubSystemType.BOS), resultMsg);
                    RetPost.ErrorCode = RegUserErrorCode.PostRegUserResultDeserializationError;
                    RetPost.ErrorMsg = errMsg;
                    SaveRegUserLog(ctx, _postRegUserOperation, string.Empty, _errorFlag, errMsg, ref _postRegUserErrorCount);
                    // 返回
                    return RetPost;
                }

                if (syncUserResult.errcode != 0)
                {
                    var errMsg = ResManager.LoadKDString("上传注册用户失败！详细错误：", "002014030030628", SubSystemType.BOS) + syncUserResult.description_cn;
                    RetPost.ErrorCode = RegUserErrorCode.PostRegUserError;
                    RetPost.ErrorMsg = errMsg;
                    SaveRegUserLog(ctx, _postRegUserOperation, string.Empty, _errorFlag, errMsg, ref _postRegUserErrorCount);
                    // 返回
                    return RetPost;
                }

                bool result = false;

                // After an accepted batch, the sync key is polled up to 180 times with 500 ms
                // pauses, about 90 seconds in all, and polling stops at the first true from
                // CheckSyncStateResult.
                for (int j = 0; j < 180; j++) // 超时：1.5min
                {
                    result = CheckSyncStateResult(ctx, syncUserResult.data.key, ref _postRegUserErrorCount);
                    if (result == true)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(500);
                }

                if (result == true)
                {
                    var successInfo = string.Format(ResManager.LoadKDString("第{0}批注册用户上传完成！", "002014030030677", SubSystemType.BOS), i + 1);
                    SaveRegUserLog(ctx, _postRegUserOperation, string.Empty, _successFlag, successInfo, ref _postRegUserErrorCount);
                }
                else
                {
                    // A timeout is logged as a failed batch, and the loop continues with the next
                    // batch.
                    var errMsg = string.Format(ResManager.LoadKDString("第{0}批注册用户上传失败，获取同步结果超时", "002014030030656", SubSystemType.BOS), i);
                    SaveRegUserLog(ctx, _postRegUserOperation, string.Empty, _errorFlag, errMsg, ref _postRegUserErrorCount);
                }
            }
            string msg = string.Format(ResManager.LoadKDString("上传注册用户正常。【{0}】个用户上传成功。", "002014030032458", SubSystemType.BOS), members.Count());
            if (_postRegUserErrorCount > 0)
            {
                // The two counts are clamped so neither drops below zero nor exceeds the member
                // total. Example: 250 members and a counter of 3 report 247 uploaded and 3 failed;
                // a counter of 300 reports 0 and 250.
                RetPost.ErrorCode = RegUserErrorCode.PostRegUserError;
                // 成功的用户
                int seccsssfulCount = members.Count() - _postRegUserErrorCount > 0 ? members.Count() - _postRegUserErrorCount : 0;
                // 失败的用户
                int errorCount = members.Count() > _postRegUserErrorCount ? _postRegUserErrorCount : members.Count();
                // 输出结果
                msg = string.Format(ResManager.LoadKDString("上传注册用户失败，【{0}】个用户上传成功，【{1}】个用户上传失败。", "002014000005548", SubSystemType.BOS), seccsssfulCount, errorCount);
            }
            // The summary uses an empty result flag, so SaveRegUserLog does not raise the counter
            // for it.
            SaveRegUserLog(ctx, _postRegUserOperation, string.Empty, string.Empty, msg, ref _postRegUserErrorCount);
            RetPost.PostRegUserErrorCount = _postRegUserErrorCount;
            RetPost.ErrorMsg = msg;
            return RetPost;
        }

        /// <summary>
        /// 转换提交列表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="regUsers"></param>
        /// <param name="packageId"></param>
        /// <returns></returns>
        private List<RegMemberInfo> ConvertToRegMember(Context ctx, List<RegUserInfo> regUsers, string packageId)
        {
            // 当前产品
            var product = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
            // Converts users into upload members without touching the caller's list, because each
            // user is cloned before its group is rewritten.
            List<RegMemberInfo> retRegMembers = new List<RegMemberInfo>();
            foreach (RegUserInfo user in regUsers)
            {
                // RegUserHelper replaces the group with the short name it gives for this product
                // and package.
                RegUserInfo newUser = user.Clone();
                //获取简称
                newUser.ApplicationGroup = RegUserHelper.GetK3CloudApplicationGroup(product, newUser.ApplicationGroup, packageId);
                // 是财务会计类且没有许可分组，只同步基础版的注册用户
                if (packageId == "K3Cloud_ERP_CY" && string.IsNullOrEmpty(newUser.ApplicationGroup)
                    && !product.Verify(newUser.UserName, "K3Cloud_ERP_CY").Sucessful)
                {
                    // For the one package id tested here, a user without a group is dropped unless
                    // the product's Verify succeeds for that user name and package.
                    continue;
                }
                RegMemberInfo member = newUser.ConvertRegMemberInfo();
                // 判断是不是不同账户空间能读取到注册用户数量（目前创新BOS相关用户类型为不能）
                bool flag = ServiceFactory.GetUserXunTongService(ctx).IsSyncUserAmount(ctx);
                // When IsSyncUserAmount is false, mid is cleared before the member is added. The
                // setting is read again for each user.
                if (!flag)
                {
                    //将MID同步规则更新为传用户ID验证
                    member.mid = string.Empty;
                }
                retRegMembers.Add(member);
            }
            return retRegMembers;
        }

        /// <summary>
        /// 保存上传注册用户日志.
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="operateName">操作类型</param>
        /// <param name="regUserName">注册用户名</param>
        /// <param name="operateResult">操作结果</param>
        /// <param name="description">操作描叙</param>
        /// <param name="errorCount">错误数</param>
        public void SaveRegUserLog(Context ctx, string operateName, string regUserName, string operateResult,
                                          string description, ref int errorCount)
        {
            try
            {

                // The counter rises only when the operation is one of the two registered-user
                // labels and the result is the error label. The strings must be these same
                // localized fields, so callers pass the fields rather than literals. The increment
                // happens before the save, so it counts even when writing the log fails.
                if (operateName == _postRegUserOperation && operateResult == _errorFlag)
                {
                    errorCount = errorCount + 1;
                }

                if (operateName == _importRegUserOperation && operateResult == _errorFlag)
                {
                    errorCount = errorCount + 1;
                }

                // Each call writes one SEC_RegUserSyncLog record through the save service, stamped
                // with ctx.UserId and the server time.
                var userFormMetaData = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_RegUserSyncLog", true) as FormMetadata;
                var logObj = userFormMetaData.BusinessInfo.GetDynamicObjectType().CreateInstance() as DynamicObject;
                logObj["FUserId_Id"] = ctx.UserId;
                logObj["FDatetime"] = DateTime.Now;
                logObj["FOperateName"] = operateName;
                logObj["FRegUserName"] = regUserName;
                logObj["FOperateResult"] = operateResult;
                // Descriptions longer than 500 characters are cut to their first 500.
                logObj["FDescription"] = description.Length > 500 ? description.Substring(0, 500) : description;

                Kingdee.BOS.Contracts.ServiceFactory.GetSaveService(ctx).Save(ctx, new DynamicObject[] { logObj });
            }
            catch (Exception ex)
            {
                // Logging failures are swallowed, so the sync continues. A null description also
                // ends up here, after the counter was already updated.
                Logger.Error("SaveRegUserLog", ex.Message, ex);
            }
        }

        /// <summary>
        /// 检查上传用户结果
        /// </summary>
        /// <param name="syncKey">同步Key</param>
        /// <param name="_postRegUserErrorCount">同步出错的个数</param>
        /// <returns></returns>
        private bool CheckSyncStateResult(Context ctx, string syncKey, ref int _postRegUserErrorCount)
        {
            // Asks the sync-result endpoint about one upload key. The instance code in the query
            // comes from the current container's K3CloudProductInstanceID.
            var container = ProductModelContainerFactory.TryGetCurrent(ctx);
            string getAccessTokenUrl1 = string.Format("{0}kdproduct/prod_instance/member/sync_result?client_id={1}&client_secret={2}&prod_inst_code={3}&key={4}",
                                               KDConfiguration.Current.MCloudOpenAPI,
                                                    RegUserClientId, RegUserClientSecret, container.KDProduct.K3CloudProductInstanceID, syncKey);

            // 上传结果
            SyncRegUserResult syncUserResult = Get.GetJson<SyncRegUserResult>(getAccessTokenUrl1);

            // Any reply with errcode 0 counts as finished and returns true, whether or not it
            // lists failures. A null reply or another errcode returns false, and PostRegUser polls
            // again.
            if (syncUserResult != null && syncUserResult.errcode == 0)
            {
                if (syncUserResult.data != null)
                {
                    // Each listed failure is logged with its account, phone, group and reason, and
                    // the listed failures are added to the error counter.
                    foreach (SyncRegUseDetail detail in syncUserResult.data)
                    {
                        string msg = string.Format(ResManager.LoadKDString("上传注册用户失败，请到云平台确认并清理注册用户信息。用户名称：{0}、 手机号码：{1}、许可分组：{2}，失败原因：{3}", "002014000004387", Kingdee.BOS.Resource.SubSystemType.BOS),
                                                detail.erp_account, detail.phone, detail.prod_group, detail.reason);
                        SaveRegUserLog(ctx, _postRegUserOperation, detail.name, _errorFlag, msg, ref _postRegUserErrorCount);
                        Logger.Info("postRegUserResult", msg);
                    }
                    // 失败的用户数量
                    _postRegUserErrorCount += syncUserResult.data.Count();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 导入注册用户.
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private ImportRegUserResult ImportRegUser(Context ctx)
        {
            // 错误次数
            int _importRegUserErrorCount = 0;
            // 导入注册用户
            ImportRegUserResult RetImport = new ImportRegUserResult();

            // Pulls the licence from the cloud and reconciles local users with its registered
            // users. Licence users are matched first by user name, then by passport together with
            // a matching phone or email. Unmatched users are created when adding is enabled.
            var container = ProductModelContainerFactory.TryGetCurrent(ctx);

            ResultInfo res = container.SyncKDProductByKDCloud(ctx);

            // IsLoadKDCloudLic decides whether the pull is logged as a success or a failure. An
            // empty success message is replaced by a localized default.
            if (container.KDProduct.IsLoadKDCloudLic)
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(res.Message))
                {
                    res.Message = ResManager.LoadKDString("更新金蝶云许可文件成功！", "002014000004290", SubSystemType.BOS);
                }
                SaveRegUserLog(ctx, _importRegUserOperation, string.Empty, _successFlag, res.Message, ref _importRegUserErrorCount);
            }
            else
            {
                SaveRegUserLog(ctx, _importRegUserOperation, string.Empty, _errorFlag, res.Message, ref _importRegUserErrorCount);
            }

            // 已注册用户
            ReadOnlyCollection<LoggedOnUserInfo> licRegUsers = container.KDProduct.RegUsers;

            // Without licence users there is nothing to match, so the method logs the problem and
            // stops with LicRegUsersNull.
            if (licRegUsers == null || licRegUsers.Count() == 0)
            {
                string msg = ResManager.LoadKDString("未找到注册用户，请先到金蝶云平台维护注册用户！", "002014030030598", SubSystemType.BOS);
                SaveRegUserLog(ctx, _importRegUserOperation, string.Empty, _errorFlag, msg, ref _importRegUserErrorCount);
                RetImport.ErrorCode = RegUserErrorCode.LicRegUsersNull;
                return RetImport;
            }

            // 获取用户信息
            List<RegUserInfo> regUsers = GeRegUserInfo(ctx);

            // 更新无效检查
            UpdateUnActiveUser(ctx, regUsers);

            // regUsers is read once for all users. The updates below also change the matched
            // RegUserInfo objects, so later matches see new names and accounts. Users created
            // inside this loop are never added to the list.
            FormMetadata userFormMetaData = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User", true) as FormMetadata;

            // 新增成功用户数
            int addUserCount = 0;
            // 更新成功用户数
            int checkUserCount = 0;
            // 新增失败用户数
            int addUserErrorCount = 0;
            //验证错误信息
            string validationErrorMsg = string.Empty;


            // 每一个注册用户执行新增更新
            for (int i = 0, n = licRegUsers.Count(); i < n; i++)
            {
                // Licence users are handled in their collection order, so an earlier rename can
                // affect how a later licence user matches.
                LoggedOnUserInfo licRegUser = licRegUsers[i];

                // 已存在相同用户
                RegUserInfo checkUser = regUsers.FirstOrDefault(u => u.UserName == licRegUser.UserName);
                // A local user with the licence user's name is updated in place: phone or email,
                // registered account and licence group. The passport link changes only when the
                // licence carries a passport. Otherwise the else branch tries a passport match,
                // which also needs the licence contact to equal the local phone or email, plus
                // either a non-empty local passport or a non-empty licence contact.
                if (checkUser != null)
                {
                    //系统内存在当前账号，则同步手机、注册账户和许可分组

                    checkUserCount++;

                    // 更新手机号
                    UpdateRegUserPhone(ctx, licRegUser, checkUser);

                    // 更新注册账户
                    UpdateRegUserAccount(ctx, regUsers, licRegUser, checkUser);

                    // 更新许可分组
                    UpdateRegUserAppGroup(ctx, licRegUser, checkUser);

                    //只有金蝶通行证不为空时，更新
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(licRegUser.KDPassportId))
                    {
                        //保存用户与通行证关系
                        SaveRegUserPassport(ctx, licRegUser, checkUser);
                        //维护用户通行证
                        UpdateUserPassportId(ctx, licRegUser, checkUser);
                    }
                }
                else //新增用户
                {
                    //ERP并没有找到与云平台授权匹配对的用户，通过以下手段找到匹配对的用户
                    //关联用户，激活用户(如果只有手机则更新为手机号，如果用户名存在，则更新用户名)
                    // 通常这种情况是ERP用户和云平台授权，授权匹配的用户或者匹配的用户名不一致，那就通过通行证在进行匹配，需要先进行电话或邮箱的校验。
                    checkUser = regUsers.FirstOrDefault(u => u.KDPassportId == licRegUser.KDPassportId && (u.Phone == licRegUser.Phone || u.Email == licRegUser.Phone)
                        && (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(u.KDPassportId) || !ObjectUtils.IsNullOrEmptyOrWhiteSpace(licRegUser.Phone)));
                    // ERP用户通过通行证匹配到对应的用户账号
                    if (checkUser != null)
                    {
                        // 注册用户名未被其他用户作为注册账户占用
                        if (!regUsers.Any(u => u.UserAccount == licRegUser.UserName))
                        {
                            // 更新用户名
                            UpdateRegUserName(ctx, regUsers, licRegUser, checkUser);
                            // 更新注册账户
                            UpdateRegUserAccount(ctx, regUsers, licRegUser, checkUser);
                            // 更新许可分组
                            UpdateRegUserAppGroup(ctx, licRegUser, checkUser);

                            // checkUserCount increases only for users renamed to the licence name.
                            // When that name is already another user's registered account, a new
                            // user is created instead.
                            checkUserCount++;
                        }
                        else
                        {
                            //系统内存在重复账号在授权用户中出现，而且从ERP的角度验证绑定的手机号或邮箱都一致，如果要绑定账户，以ERP账户激活为原则。如果手机号与邮箱未做校验，那么存在用户与授权配额不一致的状态。
                            AddNewRegUser(ctx, licRegUser, userFormMetaData, ref addUserCount, ref addUserErrorCount, ref validationErrorMsg, ref _importRegUserErrorCount);
                        }
                    }
                    else
                    {
                        // With no match by name or by passport, AddNewRegUser creates the user if
                        // adding is allowed, and updates the success and failure counts.
                        AddNewRegUser(ctx, licRegUser, userFormMetaData, ref addUserCount, ref addUserErrorCount, ref validationErrorMsg, ref _importRegUserErrorCount);
                    }
                }
            }

            // 结果
            string result = string.Format(ResManager.LoadKDString("成功新增【{0}】个注册用户，更新【{1}】个注册用户！", "002014030030658", SubSystemType.BOS), addUserCount, checkUserCount);

            string errMsg = string.Empty;
            // Any failed creation turns the whole import into ImportRegUserError. The pull
            // message, the counts and the failure count are joined with new lines.
            if (addUserErrorCount > 0)
            {
                errMsg = Environment.NewLine + string.Format(ResManager.LoadKDString("【{0}】个注册用户导入失败！", "002014000001947", SubSystemType.BOS), addUserErrorCount);
                string logInfo = res.Message + Environment.NewLine + result + Environment.NewLine + errMsg;
                SaveRegUserLog(ctx, _importRegUserOperation, string.Empty, _errorFlag, logInfo, ref _importRegUserErrorCount);
                RetImport.ErrorCode = RegUserErrorCode.ImportRegUserError;
                RetImport.ErrorMsg = logInfo;
                RetImport.ImportRegUserErrorCount = _importRegUserErrorCount;
                return RetImport;
            }

            // On success the counts are logged, and NoError is returned with the pull message and
            // counts.
            SaveRegUserLog(ctx, _importRegUserOperation, string.Empty, _successFlag, result, ref _importRegUserErrorCount);
            RetImport.ErrorCode = RegUserErrorCode.NoError;
            RetImport.ErrorMsg = res.Message + Environment.NewLine + result;
            RetImport.ImportRegUserErrorCount = _importRegUserErrorCount;
            return RetImport;
        }
        /// <summary>
        /// 更新注册用户无效的用户
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="users"></param>
        public void UpdateUnActiveUser(Context ctx, List<RegUserInfo> users)
        {
            try
            {
                // Under licence policy V2, stores the ids of local users whose cloud licence
                // member has no phone. They go into the user parameter "UnActiveUserInfo" under
                // user id -1, joined with ';'. Example: ids 101 and 205 are saved as "101;205".
                var kdProduct = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
                if (kdProduct.IsRegisterUserControlPolicyV2 && !string.IsNullOrEmpty(kdProduct.K3CloudProductInstanceID))
                {
                    // 通过实例编码读取到注册用户数据
                    var licInfoResult = CloudErpLicHelper.GetGroupMember(kdProduct.K3CloudProductInstanceID);
                    if (licInfoResult.Successful)
                    {
                        List<LoggedOnUserInfo> users1 = new List<LoggedOnUserInfo>();

                        users1 = RegUserHelper.GetRegUsers(licInfoResult.Result, kdProduct.K3CloudProductInstanceID, "K3Cloud_ERP").ToList();
                        var usersinvalid = users1.Where(a => ObjectUtils.IsNullOrEmptyOrWhiteSpace(a.Phone)).ToList();
                        List<long> usersid = new List<long>();
                        foreach (var reguser in usersinvalid)
                        {
                            // && binds tighter than ||, so a user matches on an equal non-empty
                            // passport or, separately, on an equal user name.
                            var us = users.FirstOrDefault(a => a.KDPassportId == reguser.KDPassportId && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(a.KDPassportId) || a.UserName == reguser.UserName);
                            if (us != null)
                            {
                                usersid.Add(us.UserID);
                            }
                        }
                        // When no user qualifies, nothing is saved, so any earlier value of the
                        // parameter stays.
                        if (usersid.Count() > 0)
                        {
                            string userstr = string.Join<long>(";", usersid);
                            ServiceFactory.GetUserParameterService(ctx).Save(ctx, "UnActiveUserInfo", -1L, userstr, "", true);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Errors are logged at Info level and do not stop the import that called this
                // method.
                Logger.Info("BOS UpdateUnActiveUser", e.Message);
            }
        }

        private void UpdateRegUserName(Context ctx, List<RegUserInfo> users, LoggedOnUserInfo licRegUser, RegUserInfo checkUser)
        {
            // Renames the local user to the licence name only when no user holds that name as a
            // registered account. The new name is also written into checkUser so later matches use
            // it.
            RegUserInfo RegUserinfo = users.FirstOrDefault(u => u.UserAccount == licRegUser.UserName);
            if (RegUserinfo == null)//账号未被占用
            {
                string sql = "update T_SEC_USER set FNAME=@FNAME where FUSERID=@FUSERID";
                List<SqlParam> dynamicParams = new List<SqlParam>();
                dynamicParams.Add(new SqlParam("@FNAME", KDDbType.AnsiString, licRegUser.UserName)); // 用户名
                dynamicParams.Add(new SqlParam("@FUSERID", KDDbType.Int64, checkUser.UserID)); // 用户ID
                DBUtils.Execute(ctx, sql, dynamicParams);
                checkUser.UserName = licRegUser.UserName;
            }
        }

        /// <summary>
        /// The licence field Phone holds either an email or a phone and must not be null. A value
        /// containing '@' goes to FEMAIL, anything else to FPHONE, and each write happens only when
        /// the value differs from the local one. The RegUserInfo object is not updated.
        /// </summary>
        private void UpdateRegUserPhone(Context ctx, LoggedOnUserInfo licRegUser, RegUserInfo checkUser)
        {

            // 是邮箱账户
            if (licRegUser.Phone.Contains('@') && checkUser.Email != licRegUser.Phone)
            {
                string sql = "update T_SEC_USER set FEMAIL=@FEMAIL where FUSERID=@FUSERID";
                List<SqlParam> dynamicParams = new List<SqlParam>();
                dynamicParams.Add(new SqlParam("@FEMAIL", KDDbType.AnsiString, licRegUser.Phone)); // 邮箱
                dynamicParams.Add(new SqlParam("@FUSERID", KDDbType.Int64, checkUser.UserID)); // 用户ID
                DBUtils.Execute(ctx, sql, dynamicParams);
            }

            if (!licRegUser.Phone.Contains('@') && checkUser.Phone != licRegUser.Phone)
            {
                string sql = "update T_SEC_USER set FPHONE=@FPHONE,FPHONE_SHA=@FPHONE_SHA where FUSERID=@FUSERID";
                List<SqlParam> dynamicParams = new List<SqlParam>();
                var bs = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
                // With encryption on, FPHONE is bound as an encrypted parameter. FPHONE_SHA is
                // written from the plain phone in both modes, so hash lookups keep working when
                // encryption is switched on later.
                if (bs.UserPhoneEncry)
                {
                    dynamicParams.Add(SqlParam.CreateEncyrptSqlParam(new EncryptFieldInfo("@FPHONE"), KDDbType.AnsiString, licRegUser.Phone)); // 手机
                }
                else
                {
                    dynamicParams.Add(new SqlParam("@FPHONE", KDDbType.AnsiString, licRegUser.Phone)); // 手机
                }
                string sha256 = AesEncrypUtils.GetSha256Hash(licRegUser.Phone);
                dynamicParams.Add(new SqlParam("@FPHONE_SHA", KDDbType.AnsiString, sha256)); // 手机

                dynamicParams.Add(new SqlParam("@FUSERID", KDDbType.Int64, checkUser.UserID)); // 用户ID
                DBExtendUtils.Execute(ctx, sql, dynamicParams);

            }
        }

        public List<EncryptFieldInfo> SetIsNeedEncry(Context ctx, List<string> fieldNames)
        {
            // Turns field names into EncryptFieldInfo entries only when phone encryption is on;
            // otherwise it returns an empty list. The config is fetched again on every call.
            List<EncryptFieldInfo> encryList = new List<EncryptFieldInfo>();
            var bs = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            if (bs.UserPhoneEncry)
            {
                foreach (string item in fieldNames)
                {
                    encryList.Add(new EncryptFieldInfo(item));
                }
            }
            return encryList;
        }

        /// <summary>
        /// 更新注册用户账号
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="users"></param>
        /// <param name="licRegUser"></param>
        /// <param name="checkUser"></param>
        private void UpdateRegUserAccount(Context ctx, List<RegUserInfo> users, LoggedOnUserInfo licRegUser, RegUserInfo checkUser)
        {
            // 获取配置的注册账户
            var flag = ServiceFactory.GetUserXunTongService(ctx).IsSyncUserAmount(ctx);
            // The licence account is copied only when IsSyncUserAmount is true, the licence value
            // is non-empty and different, and no local user already uses it as an account or a
            // name. Otherwise the local account stays. checkUser is updated in memory after the
            // write.
            if (flag && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(licRegUser.UserAccount) && licRegUser.UserAccount != checkUser.UserAccount)
            {
                RegUserInfo user = users.FirstOrDefault(u => u.UserAccount == licRegUser.UserAccount || u.UserName == licRegUser.UserAccount);
                if (user == null)
                {
                    string sql = "update T_SEC_USER set FUSERACCOUNT=@FUSERACCOUNT where FUSERID=@FUSERID";
                    List<SqlParam> dynamicParams = new List<SqlParam>();
                    dynamicParams.Add(new SqlParam("@FUSERACCOUNT", KDDbType.AnsiString, licRegUser.UserAccount)); // 注册账户
                    dynamicParams.Add(new SqlParam("@FUSERID", KDDbType.Int64, checkUser.UserID)); // 用户ID
                    DBUtils.Execute(ctx, sql, dynamicParams);
                    checkUser.UserAccount = licRegUser.UserAccount;
                }
            }
        }

        private void UpdateRegUserAppGroup(Context ctx, LoggedOnUserInfo licRegUser, RegUserInfo checkUser)
        {
            // Writes the licence group exactly as given, and only when it differs. The RegUserInfo
            // object keeps its old group value.
            if (checkUser.ApplicationGroup != licRegUser.ApplicationGroup)
            {
                // 更新用户许可
                long userId = checkUser.UserID;
                var shortApplicationGroup = licRegUser.ApplicationGroup;
                UpdateAppGroup(ctx, userId, shortApplicationGroup);
            }
        }

        private void UpdateAppGroup(Context ctx, long userId, string shortApplicationGroup)
        {
            // Same statement as UpdateUserGroup for a single user, but without the id threshold of
            // 16394.
            string sql = "update T_SEC_USER set FAPPGROUP=@FAPPGROUP where FUSERID=@FUSERID";
            List<SqlParam> dynamicParams = new List<SqlParam>();
            dynamicParams.Add(new SqlParam("@FAPPGROUP", KDDbType.AnsiString, shortApplicationGroup)); // 许可分组
            dynamicParams.Add(new SqlParam("@FUSERID", Kingdee.BOS.KDDbType.Int64, userId)); // 用户ID
            DBUtils.Execute(ctx, sql, dynamicParams);
        }

        /// <summary>
        /// 新增注册用户。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="licRegUser"></param>
        /// <param name="userFormMetaData"></param>
        /// <param name="addUserCount"></param>
        /// <param name="addUserErrorCount"></param>
        /// <param name="validationErrorMsg"></param>
        /// <param name="_importRegUserErrorCount"></param>
        private void AddNewRegUser(Context ctx, LoggedOnUserInfo licRegUser, FormMetadata userFormMetaData, ref int addUserCount, ref int addUserErrorCount,
            ref string validationErrorMsg, ref int _importRegUserErrorCount)
        {
            // 是否新增注册用户
            var addNewUser = ServiceFactory.GetUserXunTongService(ctx).IsAddNewRegUser(ctx);
            // Creation depends on IsAddNewRegUser. When it is off, the licence user is ignored and
            // no counter changes.
            if (addNewUser)
            {
                DynamicObject newUserObj = CreateUserByLicRegUser(ctx, userFormMetaData, licRegUser);
                var saveResult = ServiceFactory.GetSaveService(ctx).Save(ctx, userFormMetaData.BusinessInfo, new DynamicObject[] { newUserObj }, (OperateOption)null, "");
                // On success, the new id is read from the saved object and the passport is stored
                // through SaveUserPassport, which also sets FKDPASSPORTID. An empty licence
                // passport makes that step a logged no-op.
                if (saveResult.IsSuccess)
                {
                    // 保存用户通行证信息
                    UserPassportInfo passportInfo = new UserPassportInfo()
                    {
                        UserID = long.Parse(newUserObj["Id"].ToString()),
                        PassportID = licRegUser.KDPassportId,
                        AccessToken = string.Empty,
                        ModifiedDate = DateTime.Now
                    };
                    // 保存用户注册账户相关信息
                    ServiceFactory.GetUserService(ctx).SaveUserPassport(ctx, passportInfo);
                    addUserCount++;
                }
                else
                {
                    // A failed save counts once in addUserErrorCount. Each validation message is
                    // logged separately and raises the import error counter.
                    addUserErrorCount++;
                    foreach (var error in saveResult.ValidationErrors)
                    {
                        SaveRegUserLog(ctx, _importRegUserOperation, licRegUser.UserName, _errorFlag, error.Message, ref _importRegUserErrorCount);
                    }
                }
            }
        }

        private DynamicObject CreateUserByLicRegUser(Context ctx, FormMetadata userFormMetaData, LoggedOnUserInfo licRegUser)
        {
            // Builds a new SEC_User object from the licence user: its name, the data-centre
            // organization, user type 1, forbid status 'A', its group and its passport. The
            // contact goes to Email when it contains '@', otherwise to Phone.
            var userObj = userFormMetaData.BusinessInfo.GetDynamicObjectType().CreateInstance() as DynamicObject;
            userObj["Name"] = licRegUser.UserName; // 用户名
            userObj["FOrgId_Id"] = FormConst.DataCenterOrgID; // 组织
            userObj["FUserType"] = 1; // 类型
            userObj["FForbidStatus"] = "A"; // 禁用状态
            userObj["FAppGroup"] = licRegUser.ApplicationGroup; // 许可分组
            userObj["FKdPassportId"] = licRegUser.KDPassportId; // 金蝶通行证ID
            if (licRegUser.Phone.Contains('@'))
            {
                userObj["Email"] = licRegUser.Phone; // 手机号码/邮箱
            }
            else
            {
                userObj["Phone"] = licRegUser.Phone; // 手机号码/邮箱
            }

            // 获取配置的注册账户
            var flag = ServiceFactory.GetUserXunTongService(ctx).IsSyncUserAmount(ctx);
            // The registered account is copied only when IsSyncUserAmount is on.
            if (flag)
            {
                userObj["UserAccount"] = licRegUser.UserAccount; // 注册账户
            }

            // 用户所属组织
            DynamicObjectCollection userorgs = (DynamicObjectCollection)userObj["Userorg"];
            // One organization row for the data-centre organization is added to the Userorg
            // collection.
            DynamicObject itmnew = new DynamicObject(userorgs.DynamicCollectionItemPropertyType);
            itmnew["FOrgID_Id"] = FormConst.DataCenterOrgID; // 当前组织
            userorgs.Add(itmnew);

            return userObj;
        }

        /// <summary>
        /// Sets T_SEC_USER.FKDPASSPORTID directly when it differs from the licence passport. Unlike
        /// the overload taking an id and a passport string, it does not blank the id on other
        /// users.
        /// </summary>
        private void UpdateUserPassportId(Context ctx, LoggedOnUserInfo licRegUser, RegUserInfo checkUser)
        {
            if (checkUser.UserPassportId != licRegUser.KDPassportId)
            {
                string sql = "update T_SEC_USER set FKDPASSPORTID=@FKDPASSPORTID where FUSERID=@FUSERID";
                List<SqlParam> dynamicParams = new List<SqlParam>();
                dynamicParams.Add(new SqlParam("@FKDPASSPORTID", KDDbType.AnsiString, licRegUser.KDPassportId)); // 金蝶通行证
                dynamicParams.Add(new SqlParam("@FUSERID", KDDbType.Int64, checkUser.UserID)); // 用户ID
                DBUtils.Execute(ctx, sql, dynamicParams);
            }
        }

        /// <summary>
        /// Compares the passport from T_SEC_USERPASSPORT with the licence. When it is missing or
        /// different, a new row is saved through the service factory's SaveUserPassport, which also
        /// moves FKDPASSPORTID.
        /// </summary>
        private void SaveRegUserPassport(Context ctx, LoggedOnUserInfo licRegUser, RegUserInfo checkUser)
        {
            if (String.IsNullOrEmpty(checkUser.KDPassportId) || checkUser.KDPassportId != licRegUser.KDPassportId)
            {
                UserPassportInfo passportInfo = new UserPassportInfo()
                {
                    UserID = checkUser.UserID,
                    PassportID = licRegUser.KDPassportId,
                    ModifiedDate = DateTime.Now
                };
                Kingdee.BOS.Contracts.ServiceFactory.GetUserService(ctx).SaveUserPassport(ctx, passportInfo);
            }
        }

        #endregion

        #region 用户头像
        /// <summary>
        /// 更新头像
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="image"></param>
        public void UpdateHeadImg(Context ctx, byte[] image)
        {
            // The id comes from parsing ctx.UserId's text and is 0 if that is not numeric. Only
            // the user in ctx is updated.
            Int64.TryParse(ctx.UserId.ToString(), out long resultUserId);
            string sql = "update t_sec_user set FHEADIMG=@FHEADIMG where FUserId=@FUserId";
            List<SqlParam> dynamicParams = new List<SqlParam>()
            {
               new SqlParam("@FHEADIMG",KDDbType.Binary,image),
               new SqlParam("@FUserId",KDDbType.Int64,resultUserId)
            };
            DBUtils.Execute(ctx, sql, dynamicParams);
        }
        #endregion

        /// <summary>
        /// 获取个人中心用户信息
        /// </summary>
        public UserPersonalInfo GetUserPersonalInfo(Context ctx)
        {
            // Returns the current user's name, id and head image, with the image Base64-encoded
            // when the column holds data. With no matching row, the object keeps its default
            // values.
            UserPersonalInfo uerinfo = new UserPersonalInfo();
            string sql = "SELECT FNAME,FHEADIMG FROM T_SEC_USER WHERE FUSERID=@FUSERID";
            List<SqlParam> sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FUSERID",KDDbType.Int64,ctx.UserId)
            };
            using (var reader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                while (reader.Read())
                {
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(reader["FHEADIMG"]))
                    {
                        uerinfo.HeadImg = Convert.ToBase64String((byte[])reader["FHEADIMG"]);
                    }
                    uerinfo.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    uerinfo.UserId = long.Parse(ObjectUtils.GetString(ctx.UserId));
                }
            }
            return uerinfo;
        }

        #region 管理中心-用户注册配置
        /// <summary>
        /// 获取用户注册配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public UserRegConfig GetUserRegConfig(Context ctx)
        {
            // Reads the registered-user switches from the administrator's SEC_User parameters on
            // top of defaults: account sync on, new-user creation as the site configuration says,
            // forbidding off. Each switch can move its setting in one direction only, so a false
            // or missing parameter keeps the default.
            string fNoSyncUserAmount = "FNoSyncUserAmount";
            string fNoAddNewRegUser = "FNoAddNewRegUser";
            string fRegForbiddenUser = "FRegForbiddenUser";
            string fAutoRegUser = "FAutoRegUser";
            string fAutoSyncRegUser = "fAutoSyncRegUser";
            string fAutoSyncYZJUser = "fAutoSyncYZJUser";

            // 是否新增注册用户（由站点配置决定）
            bool addNewRegUser = KDConfiguration.Current.IsAddNewRegUser;
            UserRegConfig config = new UserRegConfig();
            config.IsSyncUserAmount = true;
            config.IsAddNewRegUser = addNewRegUser;
            config.IsRegForbiddenUser = false;

            IUserParameterService parameterService = ServiceFactory.GetService<IUserParameterService>(ctx);
            // 用户表单
            FormMetadata formMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User", true) as FormMetadata;

            if (formMetadata == null)
            {
                // Without user form metadata, the defaults are returned unchanged.
                return config;
            }

            // 参数对象
            string parameterFormId = formMetadata.BusinessInfo.GetForm().ParameterObjectId;
            FormMetadata parmeterMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, parameterFormId, true) as FormMetadata;
            DynamicObject dynamic = parameterService.Load(ctx, parmeterMetadata.BusinessInfo, FormConst.AdministratorID, "SEC_User", "UserParameter");

            bool isNoSyncUserAmount;
            if (dynamic.DynamicObjectType.Properties.Contains(fNoSyncUserAmount) && dynamic[fNoSyncUserAmount] != null &&
                bool.TryParse(dynamic[fNoSyncUserAmount].ToString(), out isNoSyncUserAmount))
            {
                // 不同账户空间能读取到注册用户数量（目前创新BOS相关用户类型为不能）
                if (isNoSyncUserAmount)
                {
                    config.IsSyncUserAmount = false;
                }
            }

            // 不新增注册用户
            bool isNoAddNewRegUser;
            if (dynamic.DynamicObjectType.Properties.Contains(fNoAddNewRegUser) && dynamic[fNoAddNewRegUser] != null &&
                bool.TryParse(dynamic[fNoAddNewRegUser].ToString(), out isNoAddNewRegUser))
            {
                // 不新增注册用户
                if (isNoAddNewRegUser)
                {
                    config.IsAddNewRegUser = false;
                }
            }

            // 禁用未注册用户
            bool isRegForbiddenUser;
            if (dynamic.DynamicObjectType.Properties.Contains(fRegForbiddenUser) && dynamic[fRegForbiddenUser] != null &&
                bool.TryParse(dynamic[fRegForbiddenUser].ToString(), out isRegForbiddenUser))
            {
                // 禁用未注册用户
                if (isRegForbiddenUser)
                {
                    config.IsRegForbiddenUser = true;
                }
            }

            bool isAutoRegUser;
            if (dynamic.DynamicObjectType.Properties.Contains(fAutoRegUser) && dynamic[fAutoRegUser] != null && bool.TryParse(dynamic[fAutoRegUser].ToString(), out isAutoRegUser))
            {
                // 自动注册
                if (isAutoRegUser)
                {
                    // The older FAutoRegUser switch, when set, turns on both automatic-sync
                    // settings and forces IsAutoRegUser to false.
                    config.IsAutoRegUser = false;
                    // 旧数据转换到新字段
                    config.IsAutoSyncRegUser = true;
                    config.IsAutoSyncYZJUser = true;
                }
            }
            bool isAutoSyncRegUser;
            if (dynamic.DynamicObjectType.Properties.Contains(fAutoSyncRegUser) && dynamic[fAutoSyncRegUser] != null && bool.TryParse(dynamic[fAutoSyncRegUser].ToString(), out isAutoSyncRegUser))
            {
                // 自动同步注册用户
                if (isAutoSyncRegUser)
                {
                    config.IsAutoSyncRegUser = true;
                }
            }
            bool isAutoSyncYZJUser;
            if (dynamic.DynamicObjectType.Properties.Contains(fAutoSyncYZJUser) && dynamic[fAutoSyncYZJUser] != null && bool.TryParse(dynamic[fAutoSyncYZJUser].ToString(), out isAutoSyncYZJUser))
            {
                // 自动同步亲友圈用户
                if (isAutoSyncYZJUser)
                {
                    config.IsAutoSyncYZJUser = true;
                }
            }
            return config;
        }
        #endregion

        #region 市场服务同步用户信息
        public MarketSupplyUserInfo GetMarketSupplyUser(Context ctx)
        {
            // Copies identity fields from ctx, then fills the centre name, contact and phone from
            // the parent of the current organization. If either organization cannot be loaded,
            // those three fields keep their defaults.
            MarketSupplyUserInfo userInfo = new MarketSupplyUserInfo();
            userInfo.userId = ctx.UserId;
            userInfo.username = ctx.UserName;
            userInfo.userPhone = ctx.UserPhone;
            userInfo.userEmail = ctx.UserEmail;
            userInfo.kdUid = ctx.KDPassportId;
            userInfo.enterpriseName = ctx.CustomName;
            userInfo.dbId = ctx.DBId;
            IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
            IViewService service2 = ServiceFactory.GetViewService(ctx);
            FormMetadata formMetadata = (FormMetadata)service.Load(ctx, "ORG_Organizations", true);
            DynamicObject organization = service2.LoadSingle(ctx, ctx.CurrentOrganizationInfo.ID, formMetadata.BusinessInfo.GetDynamicObjectType());
            if (organization != null)
            {
                string parentOrgId = ObjectUtils.GetString(organization["ParentOrg_Id"]);
                DynamicObject parentOrganization = service2.LoadSingle(ctx, parentOrgId, formMetadata.BusinessInfo.GetDynamicObjectType());
                if (parentOrganization != null)
                {
                    userInfo.centerName = ObjectUtils.GetString(parentOrganization["Name"]);
                    userInfo.centerUser = ObjectUtils.GetString(parentOrganization["Contact"]);
                    userInfo.centerUserPhone = ObjectUtils.GetString(parentOrganization["Tel"]);
                }
            }
            return userInfo;
        }
        #endregion

        #region 获取水印相关配置
        public IDictionary<string, string> GetGlobalWatermarkFieldConfig(Context ctx, string formid, List<string> notShowFields)
        {
            // Returns key-to-caption pairs for the form's header fields plus the two special
            // placeholders. The special entries are assigned by indexer, so they replace a field
            // with the same key.
            var dict = GetUserBilField(ctx, formid, notShowFields);
            var dataDict = GetSpecialData();
            foreach (var data in dataDict)
            {
                dict[data.Key] = data.Value;
            }
            return dict;
        }
        /// <summary>
        /// 获取formId根数据实体中bill模式的字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <param name="notShowFileds"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetUserBilField(Context ctx, string formId, List<string> notShowFileds)
        {
            // Returns an empty dictionary when the form metadata, or its entity of type
            // MainBillEntityElementType, is missing.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            var formMetadata = ServiceHelper.GetService<IMetaDataService>().Load(ctx, formId, true) as FormMetadata;
            if (formMetadata == null)
            {
                return dict;
            }
            var entity = formMetadata.BusinessInfo.Entrys.FirstOrDefault(t => t.ElementType == MainBillEntityElementType);
            if (entity == null)
            {
                return dict;
            }
            var fields = entity.Fields;
            foreach (var curField in fields)
            {
                // Only elements of type FieldElementType that are not listed in notShowFileds are
                // added, each captioned in the user's locale.
                if (curField.ElementType != FieldElementType)
                {
                    continue;
                }
                if (notShowFileds.Any(t => t == curField.Key))
                {
                    continue;
                }
                dict.Add(curField.Key, curField.Name[ctx.UserLocale.LCID]);
            }
            return dict;
        }
        /// <summary>
        /// 获取特殊数据
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetSpecialData()
        {
            // The keys are the placeholders that ParseWatermarkContent replaces with the
            // data-centre name and the current time; the values are their localized captions.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // {数据中心名称}
            var dataCenterName = ResManager.LoadKDString("数据中心", "002002030026436", SubSystemType.BOS);
            // {当前时间}
            var currentTime = ResManager.LoadKDString("登录时间", "002002030036291", SubSystemType.BOS);
            dict.Add(CONST_DATACENTERNAMEBDKEY, dataCenterName);
            dict.Add(CONST_CURRENTTIMEBDKEY, currentTime);
            return dict;
        }
        /// <summary>
        /// Both keys are used by GetSpecialData and by ParseWatermarkContent.
        /// </summary>
        private const string CONST_DATACENTERNAMEBDKEY = "DataCenterNameBD";
        private const string CONST_CURRENTTIMEBDKEY = "CurrentTimeBD";
        // 单据头实体的元素类型
        private const int MainBillEntityElementType = 34;
        // 字段的元素类型
        private const int FieldElementType = 1;

        #endregion

        #region 获取用户全局水印配置
        /// <summary>
        /// 获取用户全局水印配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="watermarkData">预览水印时数据参数,格式：{StartWatermark:true/false,WatermarkContentId:val,Opacity:val}</param>
        /// <returns></returns>
        public UserWatermarkSetInfo GetGlobalWatermarkConfig(Context ctx, DynamicObject watermarkData)
        {
            // Defaults are watermark off, opacity 0.1 and a single-space text. A null context or a
            // mobile client gets these defaults unchanged.
            var result = new UserWatermarkSetInfo
            {
                IsStart = false,
                LicText = "",
                Opacity = 0.1,
                WatermarkText = " "
            };
            // 移动端无须设置水印
            if (ctx == null || ctx.ClientType == ClientType.Mobile)
            {
                return result;
            }
            try
            {
                #region 授权显示的水印
                // The licence text is set before the user settings are read, so it is returned
                // even when the user watermark is off.
                var licText = ServiceFactory.GetLicenseService(string.Empty).GetWatermarkLicText(ctx);
                result.LicText = licText;
                #endregion 授权显示的水印

                #region 用户维护的显示水印
                DynamicObject setupDynamic = null;
                // Preview data, when given, takes the place of the stored BD_BasePlatform
                // parameters.
                if (watermarkData != null)
                {
                    setupDynamic = watermarkData;
                }
                else
                {
                    setupDynamic = ServiceHelper.GetService<ISystemParameterService>().Load(ctx, 0, 0, "BD_BasePlatform", 0, true);
                }
                if (setupDynamic == null)
                {
                    return result;
                }
                if (setupDynamic["StartWatermark"] == null)
                {
                    return result;
                }
                if (!Convert.ToBoolean(setupDynamic["StartWatermark"]))
                {
                    return result;
                }
                result.IsStart = true;
                result.ShowType = 1;
                // Opacity is stored as a percentage. Example: 30 becomes 0.3.
                result.Opacity = Convert.ToInt32(setupDynamic["Opacity"]) / 100.0;
                var watermarkContentId = ObjectUtils.GetString(setupDynamic["WatermarkContentId"]);
                if (string.IsNullOrEmpty(watermarkContentId))
                {
                    return result;
                }
                result.WatermarkText = ParseWatermarkContent(ctx, watermarkContentId);
                if (string.IsNullOrEmpty(result.WatermarkText))
                {
                    // Text that resolves to empty keeps IsStart true but sets ShowType to 0.
                    result.ShowType = 0;
                }
                #endregion 用户维护的显示水印

                return result;
            }
            catch (Exception ex)
            {
                // Errors are logged, and whatever was filled so far is returned.
                Logger.Error("BAS", "GetGlobalWatermarkConfig", ex);
                return result;
            }
        }

        public void StatisticUserLogoff(Context ctx)
        {
            // Skipped on the management site. Otherwise stamps the logoff time on this user's most
            // recent login row for the current Gsid; a null Gsid is matched as the empty string.
            if (KDConfiguration.Current.IsManagementSite)
            {
                return;
            }
            try
            {
                var nowDate = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
                var format = nowDate.ToString("yyyy-MM-dd HH:mm:ss");
                // row_number ordered by FLoginTime descending marks the newest row as 1, so only
                // that row is updated. The doubled braces become literal braces, producing a
                // {ts'...'} literal from the formatted server time.
                var sqlStr = string.Format("update T_BAS_USERLOGINSTATISTICS set FLOGOFFTIME={{ts'{0}'}} where FID in (select FID FROM (select FID,row_number() over (order by FLoginTime desc) franks from T_BAS_USERLOGINSTATISTICS a where a.FUserId=@FUserId and a.FGSID=@FGSID) b where b.franks=1)", format);
                var sqlParams = new List<SqlParam>
                {
                    new SqlParam("@FUserId", KDDbType.Int64, ctx.UserId),
                    new SqlParam("@FGSID", KDDbType.AnsiString, ctx.Gsid ?? string.Empty)
                };
                DBUtils.Execute(ctx, sqlStr, sqlParams);
            }
            catch (KDException ex)
            {
                // Only KDException is caught here; other exceptions reach the caller.
                Logger.Error(nameof(StatisticUserLogoff), "Statistic User Logoff Failed" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 解析水印内容
        /// </summary>
        private string ParseWatermarkContent(Context ctx, string watermarkContent)
        {
            // 用户字段正则表达式
            string regex = @"\{.*?\}";
            // The lazy pattern takes each brace pair separately. Example: "{Name}-{CurrentTimeBD}"
            // gives two matches, "{Name}" and "{CurrentTimeBD}".
            var perform = new Regex(regex, RegexOptions.IgnoreCase);
            // 解析水印内容
            var mc = perform.Matches(watermarkContent);
            //用户字段要显示的数据
            var formMetadata = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "SEC_User", true) as FormMetadata;
            // The current user's SEC_User object supplies the values for placeholders that name
            // its fields.
            var dynamic = ServiceHelper.GetService<IViewService>().LoadSingle(ctx, ctx.UserId, formMetadata.BusinessInfo.GetDynamicObjectType());

            foreach (Match m in mc)
            {
                // 包含{},需清理解析
                string key = m.Value;
                // Replace swaps every occurrence, so a placeholder repeated in the text is fully
                // handled at its first match.
                var fieldName = key.Trim(new char[] { '{', '}' });
                if (CONST_DATACENTERNAMEBDKEY == fieldName)
                {
                    watermarkContent = watermarkContent.Replace(key, ObjectUtils.GetString(ctx.DataCenterName));
                }
                else if (CONST_CURRENTTIMEBDKEY == fieldName)
                {

                    // The time uses the server clock in the "yyyy-MM-dd HH:mm" format.
                    watermarkContent = watermarkContent.Replace(key, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                }
                else
                {
                    var curField = formMetadata.BusinessInfo.GetField(fieldName);
                    // Placeholders that are neither special keys nor fields of the user form stay
                    // in the text as written.
                    if (curField != null)
                    {
                        var value = ObjectUtils.GetString(curField.GetFieldValue(dynamic));
                        watermarkContent = watermarkContent.Replace(key, value);
                    }
                }
            }
            return watermarkContent;
        }

        #endregion

        public DynamicObject GetUserNameAndIdByPhone(Context ctx, string phone)
        {
            // 通过手机号获得用户ID
            string per = "select  A.FUSERID,A.FNAME  from T_SEC_USER A where A.FPHONE=@FPHONE";
            // Returns the first user's FUSERID and FNAME for the phone, or null when none matches.
            // With encryption on, the phone is hashed through YunZhiJiaService.GetPhoneSHA, and
            // the first hash is compared with FPHONE_SHA.
            List<SqlParam> sqlParam = new List<SqlParam> { };
            var bs = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);//判断用户读取配置
            if (bs.UserPhoneEncry)  //加密
            {
                var PhoneSha256 = new YunZhiJiaService().GetPhoneSHA(new List<string>() { phone });
                per = "select  A.FUSERID,A.FNAME  from T_SEC_USER A where A.FPHONE_SHA=@FPHONE_SHA";
                sqlParam.Add(new SqlParam("@FPHONE_SHA", KDDbType.String, PhoneSha256[0])); // 手机号
            }

            else
            {
                sqlParam.Add(new SqlParam("@FPHONE", KDDbType.String, phone)); // 手机号
            }


            var user = DBUtils.ExecuteDynamicObject(ctx, per, null, null, CommandType.Text, sqlParam.ToArray());
            if (user == null || user.Count == 0)
            {

                return null;

            }

            return user[0];
        }

        public ResultInfo KickOffALLUser(Context ctx)
        {
            ResultInfo resultInfo = new ResultInfo();
            try
            {
                // 实际的发送逻辑
                IUserMangerService userMangerService = ServiceHelper.GetService<IUserMangerService>();

                // 在线用户集合
                List<LoggedOnUserInfo> onlineUsers = new List<LoggedOnUserInfo>();
                // Kicks every online session except the administrator's, tags each with the
                // administrator-business logout type and records it in the container's
                // LogoutUsers.
                onlineUsers = userMangerService.GetOnlineUsers(ctx, null);
                ProductModelContainer container = ProductModelContainerFactory.TryGetCurrent(ctx);

                foreach (LoggedOnUserInfo user in onlineUsers)
                {
                    if (user.UserID != FormConst.AdministratorID)
                    {
                        user.KickoutType = (int)LogoutTypeEnum.AdministratorBusinessMatters;
                        BusinessObjectUsers.KickOffUser(ctx, user.UserToken, true);
                        container.LogoutUsers.Add(user);
                        // Message ends up holding the token of the last session kicked.
                        resultInfo.Message = user.UserToken;
                    }
                }
                resultInfo.Successful = true;
            }
            catch (Exception ex)
            {
                resultInfo.Message = ex.Message;
                resultInfo.Successful = false;
                Logger.Error("KickOffUser Error:", ex.Message, ex);
            }

            return resultInfo;
        }

        /// <summary>
        /// 踢出用户
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userTokenList"></param>
        /// <returns></returns>
        public ResultInfo KickOffUserByUserToken(Context ctx, List<string> userTokenList)
        {
            ResultInfo resultInfo = new ResultInfo();
            try
            {
                // 实际的发送逻辑
                IUserMangerService userMangerService = ServiceHelper.GetService<IUserMangerService>();

                // 在线用户集合
                List<LoggedOnUserInfo> onlineUsers = new List<LoggedOnUserInfo>();
                // Kicks only online sessions whose token is in the list; tokens without an online
                // session are ignored. Exceptions are logged, not rethrown.
                onlineUsers = userMangerService.GetOnlineUsers(ctx, null);
                ProductModelContainer container = ProductModelContainerFactory.TryGetCurrent(ctx);

                foreach (LoggedOnUserInfo user in onlineUsers)
                {
                    if (userTokenList.Contains(user.UserToken))
                    {
                        BusinessObjectUsers.KickOffUser(ctx, user.UserToken, true);
                        container.LogoutUsers.Add(user);
                        resultInfo.Message = user.UserToken;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("KickOffUser Error:", ex.Message, ex);
            }
            return resultInfo;
        }

        /// <summary>
        /// 更新用户是否需要踢出记录
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="UserTokenList"></param>
        /// <param name="userIds"></param>
        /// <param name="isKick"></param>
        /// <returns></returns>
        public ResultInfo UpdateUserKickInfo(Context ctx, List<string> UserTokenList, List<long> userIds, bool isKick)
        {
            var resultInfo = new ResultInfo();
            try
            {
                // Sends the token list with ctx.TenantId to the licence management site and
                // returns its answer. Failures become an unsuccessful result.
                var webProxy = new ProductModelManagerProxy();
                webProxy.HostURL = KDConfiguration.Current.LicManagementSiteUrl;
                resultInfo = webProxy.UpdateUserKickInfo(ctx, ctx.TenantId, UserTokenList);
            }
            catch (Exception ex)
            {
                resultInfo.Successful = false;
                resultInfo.Message = ex.Message;
                Logger.Error("KickOffUser Error:", ex.Message, ex);
            }
            return resultInfo;
        }

        /// <summary>
        /// 踢出
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userIds"></param>
        /// <param name="kickType"></param>
        /// <returns></returns>
        public ResultInfo KickOffUser(Context ctx, List<long> userIds, int kickType)
        {
            var resultInfo = new ResultInfo();
            try
            {
                // 实际的发送逻辑
                IUserMangerService userMangerService = ServiceHelper.GetService<IUserMangerService>();

                // 在线用户集合
                List<LoggedOnUserInfo> onlineUsers = new List<LoggedOnUserInfo>();
                // Online sessions are looked up 50 user ids at a time. Example: 120 ids are sent
                // as 50, 50 and 20.
                int start = 0;
                while (start < userIds.Count)
                {
                    int count = userIds.Count - start > 50 ? 50 : userIds.Count - start;
                    var userIdList = userIds.GetRange(start, count);
                    start += count;
                    var userDict = userMangerService.GetOnlineUsersByIds(ctx, userIdList);
                    if (userDict != null && userDict.Count > 0)
                    {
                        foreach (var usersInfo in userDict)
                        {
                            onlineUsers.AddRange(usersInfo.Value);
                        }
                    }
                }
                ProductModelContainer container = ProductModelContainerFactory.TryGetCurrent(ctx);
                foreach (LoggedOnUserInfo user in onlineUsers)
                {
                    // A session is kicked when the type is LicExpire, when the type is
                    // RegUserChange and the session is flagged IsNeedKickOut, or, for any type,
                    // when it belongs to the administrator.
                    if (kickType == (int)LogoutTypeEnum.LicExpire || //完全踢出
                                     (kickType == (int)LogoutTypeEnum.RegUserChange && user.IsNeedKickOut) ||//用户许可变更被勾选
                                     FormConst.AdministratorID == user.UserID)//管理员
                    {
                        user.KickoutType = kickType;
                        BusinessObjectUsers.KickOffUser(ctx, user.UserToken, true);
                        container.LogoutUsers.Add(user);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("KickOffUser Error:", ex.Message, ex);
            }
            return resultInfo;
        }

        /// <summary>
        /// 评估用户名与密码是否正确
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userId">用户ID</param>
        /// <param name="strMMPD">密码，isEncryed为true时为密文</param>
        /// <param name="isEncryed">是否加密</param>
        /// <returns></returns>
        public ResultInfo VerifyUserPassword(Context ctx, long userId, string strMMPD, bool isEncryed)
        {
            ResultInfo result = new ResultInfo();

            result.Successful = false;

            //检查用户是否超过最大次数验证
            UserVerifyErrorCounter errorCounter = new UserVerifyErrorCounter();
            // Checks run in this order: lockout by the error counter (code 1), unknown user (code
            // 2), wrong password (code 3). Codes 2 and 3 share one message and both add to the
            // counter; code 1 does not.
            bool isMaxCount = errorCounter.IsMaxCount(ctx, userId);
            if (isMaxCount)
            {//已经超过最大次数（尝试次数由管理中心进行设置）
                result.Message = ResManager.LoadKDString("用户密码验证已达最大次数，请稍后再试!", "002002000021043", SubSystemType.BOS);//给界面显示友好提示
                result.ErrorCode = 1; //报错代表超过最大次数
                return result;
            }

            UserRepository staffRepository = new UserRepository(ctx);
            // pwdInfo holds the stored hash at index 0 and the salt at index 1.
            string[] pwdInfo = staffRepository.GetUserPasswordInfo(userId);
            if (ListUtils.IsEmpty(pwdInfo))
            {//用户不存在
                result.Message = ResManager.LoadKDString("用户或密码不正确", "002002000021066", SubSystemType.BOS);
                result.ErrorCode = 2;//报错代表用户名不对
                errorCounter.Count(ctx, userId);
                return result;
            }
            string referencePwd = pwdInfo[0];
            string salt = pwdInfo[1];
            string strMMSalt = strMMPD;//加密后的密码
            if (!isEncryed)//表示密码未加密
            {
                // Plain text is hashed with the stored salt through GenSecurityPW. When isEncryed
                // is true, the caller's value is compared as given.
                strMMSalt = ConfidentialDataSecurityUtil.GenSecurityPW(strMMPD, salt);
            }

            // The != operator compares the two strings ordinally, so any difference in case or
            // padding fails.
            if (strMMSalt != referencePwd)//比较失败
            {
                result.Message = ResManager.LoadKDString("用户或密码不正确", "002002000021066", SubSystemType.BOS);
                result.ErrorCode = 3; //报错代表用户名对但密码错误
                errorCounter.Count(ctx, userId);
                return result;
            }

            result.Successful = true;
            return result;


        }
    }

}
