/*
 * Keeps the platform's user table and the Yunzhijia (XunTong) mapping table T_SEC_XTuserMap in
 * step, and answers lookups between user ids, open ids and phone numbers. ImportUsers drives the
 * main path: it reads configuration, obtains an access helper, loads the selected users, pages
 * through the remote person list, adds missing people, fetches their open ids, then calls
 * DeleteXunTongUserMap and UpdateXunTongUserMap on the mapping list in that order. Whether phones
 * are stored encrypted is read through GetUserOperationConfig, cached for twenty minutes per
 * database, and that flag decides whether queries match on FPHONE or on its SHA-256 column
 * FPHONE_SHA. Failures along the import path are written to the registration log through
 * SaveRegUserLog and returned in a XunTongUserResult rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Msg;
using Kingdee.XT.Open;
using Kingdee.XT.Open.Model;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.Resource;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Core.YunZhiJia;
using Kingdee.XT.Open.Result;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 云之家用户同步服务
    /// </summary>
    public class UserXunTongService : IUserXunTongService
    {
        /// <summary>
        /// Cached application host for meeting links; filled by SendMeetingToXTUser on first use
        /// and reused by later calls on the same instance, so a changed system parameter is not
        /// picked up until a new instance is created.
        /// </summary>
        private string fCloudServiceHost;

        #region 同步用户到云之家
        /// <summary>
        /// Localized labels loaded once per instance; they are the operation name and the success
        /// or failure flag that every SaveRegUserLog call in the import path writes.
        /// </summary>
        string _operationName = ResManager.LoadKDString("同步云之家用户", "002014030030737", SubSystemType.BASE);
        /// <summary>
        /// Operation name used only for log entries about obtaining or initializing the Yunzhijia
        /// configuration in GetYunZhiJiaHelperClass.
        /// </summary>
        string _initYunzhijiaInfo = ResManager.LoadKDString("配置云之家", "002014030032211", SubSystemType.BASE);
        string _errorFlag = ResManager.LoadKDString("失败", "002011030004996", SubSystemType.BASE);
        string _successFlag = ResManager.LoadKDString("成功", "002011030004993", SubSystemType.BASE);
        #endregion

        #region UserXunTong
        /// <summary>
        /// 创建数据表
        /// </summary>
        private DataTable CreateDataTable()
        {
            //设置数据表结构
            DataTable _dataTable = new DataTable("T_SEC_USERXUNTONG")
            {
                Columns =
                {
                    new DataColumn("FUSERID", typeof(int)),
                    new DataColumn("FIMPROTDATE", typeof(DateTime))
                }
            };
            // Column names match the @FUSERID and @FIMPROTDATE parameters of the insert issued by
            // AddImportHistory.
            return _dataTable;
        }
        /// <summary>
        /// 生成数据表
        /// </summary>
        private DataTable GetDataTable(DataTable dt, List<int> userIds)
        {
            // Taken once before the loop, so every row of one batch carries the same import time.
            DateTime dtmNow = DateTime.Now;
            // One row per id, duplicates included; an empty list leaves the table with no rows.
            foreach (int userId in userIds)
            {
                // 创建一个和表结构相同的Row对象
                DataRow dr = dt.NewRow();
                dr["FUSERID"] = userId;
                dr["FIMPROTDATE"] = dtmNow;
                dt.Rows.Add(dr);
            }
            // Returns the same table instance that was passed in, now with the added rows.
            return dt;
        }

        /// <summary>
        /// 设置导入历史日志
        /// </summary>
        public void AddImportHistory(Context ctx, List<int> userIds)
        {
            // Builds the schema first, then fills it; the two steps must run in this order because
            // GetDataTable uses NewRow from the given table.
            DataTable dt = CreateDataTable();
            dt = GetDataTable(dt, userIds);

            #region 批量大数据导出
            string strSQL = "insert into T_SEC_USERXUNTONG(FUSERID,FIMPROTDATE) values(@FUSERID,@FIMPROTDATE)";
            // Sends all rows in one bulk operation using the parameterized insert as the row
            // template.
            DBUtils.BulkInserts(ctx, strSQL, "", dt);
            #endregion
        }

        /// <summary>
        /// 获取已导出人员
        /// </summary>
        public List<int> GetXunTongUser(Context ctx, List<string> openIds)
        {
            // An empty input returns an empty list without touching the database.
            List<int> expUsers = new List<int>();
            if (openIds.Count == 0)
            {
                return expUsers;
            }
            // The fragment produced here is placed inside EXISTS and filtered by b.FID, so each
            // map row is kept when its FOPENID is in the passed set.
            string strInnerWhile = StringUtils.GetSqlWithCardinality(openIds.Distinct().Count(), "@FOPENID", 2, false);

            // The join to T_SEC_USER drops map rows whose user no longer exists, so the result can
            // be shorter than the input even when every open id is mapped.
            string strSQL = string.Format(@" SELECT tsu.FUSERID FROM T_SEC_USER tsu  JOIN 
                            (SELECT FUSERID FROM T_SEC_XTuserMap WHERE EXISTS ({0} WHERE b.FID=FOPENID)) tsx
                            ON tsu.FUSERID = tsx.FUSERID ", strInnerWhile); //查询云之家用户，是已经导出的用户
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, new SqlParam("@FOPENID", KDDbType.udt_varchartable, openIds.ToArray())))
            {
                while (reader.Read())
                {
                    // FUSERID is read as a 32-bit integer from the first column.
                    int userId = reader.GetInt32(0);
                    expUsers.Add(userId);
                }
                reader.Close();
            }
            return expUsers;
        }

        /// <summary>
        /// 获取云之家的用户列表接口
        /// </summary>
        public List<UserMapInfo> GetK3CloudUser(Context ctx, List<string> openIds)
        {
            // The encryption flag decides below whether the stored phone is decrypted before being
            // returned.
            UserOptionConfig userOptionConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            FieldEncryptionHelper encryptionHelper = new FieldEncryptionHelper(ctx);
            List<UserMapInfo> userMapInfoList = new List<UserMapInfo>();

            UserMapInfo userMapInfo = null;
            if (openIds.Count == 0)
            {
                return userMapInfoList;
            }
            // Here the fragment is used as a joined derived table B, so map rows are matched to
            // the open id set by A.FOPENID=B.FID.
            string strInnerWhile = StringUtils.GetSqlWithCardinality(openIds.Distinct().Count(), "@FOPENID", 2, true);
            string strSQL = string.Format(@"select * from (
    select U.FUSERID,X.FPHONE,X.FOPENID,U.FNAME,X.FURL,X.FUserType from t_sec_xtusermap X inner join t_sec_user U on X.FUSERID=U.FUSERID  
	) A  INNER JOIN " + strInnerWhile + " B ON A.FOPENID=B.FID");

            // The FPHONE field list is handed to the reader together with the query, as in the
            // other phone-reading queries of this class.
            List<EncryptFieldInfo> encryptFieldInfoList = new UserService().SetIsNeedEncry(ctx, new List<string>() { "FPHONE" });

            // The distinct open ids go into the table parameter, so a repeated open id produces
            // one set of rows.
            List<SqlParam> paramList = new List<SqlParam>() { new SqlParam("@FOPENID", KDDbType.udt_varchartable, openIds.Distinct().ToArray()) };
            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, strSQL, paramList, encryptFieldInfoList))
            {
                while (reader.Read())
                {
                    userMapInfo = new UserMapInfo();
                    // The user id is read as a string and converted through Long2Int.
                    userMapInfo.UserId = DictionaryUtils.Long2Int(DBReaderUtils.GetString(reader, "FUSERID"));
                    // When phone encryption is on, the stored value is passed to Descryption and
                    // the result converted to a string; otherwise the stored text is returned as
                    // is.
                    userMapInfo.Phone = userOptionConfig.UserPhoneEncry ?  ObjectUtils.GetString(encryptionHelper.Descryption(DBReaderUtils.GetString(reader, "FPHONE"), true)) : DBReaderUtils.GetString(reader, "FPHONE");
                    userMapInfo.OpenId = DBReaderUtils.GetString(reader, "FOPENID");
                    userMapInfo.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    userMapInfo.PhotoUrl = DBReaderUtils.GetString(reader, "FURL");
                    userMapInfo.UserType = DBReaderUtils.GetString(reader, "FUserType");
                    userMapInfoList.Add(userMapInfo);
                }
            }
            return userMapInfoList;
        }

        public int? GetXunTongUser(Context ctx, string openId)
        {
            int? userId = null;
            // Rows mapped to user 0 are ignored, so an open id known only as a placeholder row
            // yields null.
            string strSQL = "SELECT FUSERID FROM T_SEC_XTuserMap WHERE FOPENID=@FOPENID and FUSERID!=0";
            SqlParam param = new SqlParam("@FOPENID", KDDbType.AnsiString, openId);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, param))
            {
                // Only the first row is used; if the open id has several mappings, which one wins
                // depends on the database's row order.
                if (reader.Read())
                {
                    userId = reader.GetInt32(0);
                }
            }
            // Null means no mapping with a nonzero user was found.
            return userId;
        }

        /// <summary>
        /// 通过手机号获取对应的OpenID
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="phone"></param>
        /// <returns></returns>
        public string GetOpenId(Context ctx, string phone)
        {
            // Empty string is returned when no mapping matches.
            string result = string.Empty;
            List<EncryptFieldInfo> encryptFieldInfoList = new UserService().SetIsNeedEncry(ctx, new List<string>() { "FPHONE" });
            string strSQL = "SELECT FOPENID FROM T_SEC_XTuserMap WHERE FPHONE=@FPHONE and FPHONE is not null and FPHONE!=' '";
            List<SqlParam> paramList = new List<SqlParam>() { new SqlParam("@FPHONE", KDDbType.AnsiString, phone) };

            //判断手机号是否加密
            UserOptionConfig userOptionConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            // With encryption on, the plain phone cannot be compared to the stored column, so the
            // query switches to comparing the SHA-256 hash of the input with FPHONE_SHA.
            if (userOptionConfig.UserPhoneEncry)
            {
                //SHA 加密
                string phoneSHA = AesEncrypUtils.GetSha256Hash(phone);

                // Both variants still require FPHONE itself to be non-blank, so rows whose phone
                // was cleared are never returned.
                strSQL = "SELECT FOPENID FROM T_SEC_XTuserMap WHERE FPHONE_SHA=@FPHONE_SHA and FPHONE is not null and FPHONE!=' '";
                paramList = new List<SqlParam>() { new SqlParam("@FPHONE_SHA", KDDbType.AnsiString, phoneSHA) };
            }

            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, strSQL, paramList, encryptFieldInfoList))
            {
                // Only the first matching open id is returned.
                if (reader.Read())
                {
                    result = reader.GetString(0);
                }
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// UserID To OpenId
        /// </summary>
        public string GetXunTongOpenID(Context ctx, int userID)
        {
            // The left join combined with the filter on U.FUSERID keeps only map rows whose user
            // exists, so it behaves like an inner join.
            string sqlQueryMapByOpenIDs = string.Format(@" SELECT X.FOPENID FROM T_SEC_XTuserMap  X left join t_sec_user U on X.FUSERID=U.FUSERID WHERE U.FUSERID={0} ", userID);

            string openID = string.Empty;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sqlQueryMapByOpenIDs))
            {
                if (reader.Read())
                {
                    // Empty string is returned when the user has no mapping.
                    openID = reader.GetString(0);
                }
                reader.Close();
            }
            return openID;
        }

        /// <summary>
        /// 用户ID批量转OPENID
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public List<string> GetXunTongOpenIds(Context ctx, List<string> userIds)
        {
            List<string> result = new List<string>();
            // An empty list returns a new empty list, not the input.
            if (userIds.Count == 0)
            {
                return result;
            }

            long userId = 0;
            // All entries must parse as long; one non-numeric entry stops the check at that entry.
            bool allAreUserIds = true;
            foreach (var user in userIds)
            {
                if (!long.TryParse(user, out userId))
                {
                    allAreUserIds = false;
                    break;
                }
            }

            // 不是用户ID的时候，还是原样返回
            if (!allAreUserIds)
            {
                // The caller's own list is returned here, so for input ["12","abc"] the output is
                // that same list object, treated as open ids already.
                return userIds;
            }

            // The distinct ids go into an integer table parameter and are matched inside EXISTS
            // against each map row's FUSERID.
            string strInnerWhile = StringUtils.GetSqlWithCardinality(userIds.Distinct().Count(), "@FUSERID", 1, false);
            string sqlQueryMapByOpenIDs = "select FOPENID from T_SEC_XTuserMap WHERE EXISTS (" + strInnerWhile + " WHERE b.FID=FUSERID)";

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sqlQueryMapByOpenIDs, new SqlParam("@FUSERID", KDDbType.udt_inttable, userIds.Distinct().ToArray())))
            {
                while (reader.Read())
                {
                    var oid = reader.GetString(0);
                    // Null or empty open ids are skipped, so the result can hold fewer entries
                    // than the input, and its order follows the database rows, not the input.
                    if (!string.IsNullOrEmpty(oid))
                    {
                        result.Add(oid);
                    }
                }
            }
            return result;
        }

        #endregion

        #region 同步云之家的User到K/3 Cloud
        /// <summary>
        /// 删除云之家user数据的多余数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="UserMapInfoList"></param>
        public void DeleteXunTongUserMap(Context ctx, List<UserMapInfo> UserMapInfoList)
        {
            try
            {
                // The encryption flag chooses whether the phone comparisons below use FPHONE or
                // FPHONE_SHA.
                var userOptionConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);

                List<SqlObject> batchMap = new List<SqlObject>();
                //按照手机号不一致删除
                string SQL_PhoneNumNotEq = "delete from T_SEC_XTuserMap where FOPENID=@FOPENID and FPHONE!=@FPHONE and FPHONE!=' ' and FPHONE is not null";
                //按用户ID不一致删除
                string SQL_FUSERIDNotEq = "delete from T_SEC_XTuserMap where FOPENID=@FOPENID and FUSERID!=@FUSERID ";
                //按用户ID&&手机号不一致删除
                string SQL_FPHONENotEq = "delete from T_SEC_XTuserMap where FUSERID=@FUSERID and FPHONE!=@FPHONE and FUSERID!=0 and FUSERID is not null  and FPHONE!=' ' and FPHONE is not null";
                //无YZJ账户的脏数据
                string SQL_PHONENotExists = "delete from T_SEC_XTuserMap where FOPENID=@FOPENID and ( FPHONE=' ' or FPHONE is  null) and (FUSERID=0 or FUSERID is  null) ";

                // With encryption on, the two phone comparisons are replaced by hash comparisons;
                // the open id and user id deletes are the same in both modes.
                if (userOptionConfig.UserPhoneEncry)
                {
                    SQL_PhoneNumNotEq = "delete from T_SEC_XTuserMap where FOPENID=@FOPENID and FPHONE_SHA!=@FPHONE_SHA and FPHONE!=' ' and FPHONE is not null";
                    //按用户ID&&手机号不一致删除
                    SQL_FPHONENotEq = "delete from T_SEC_XTuserMap where FUSERID=@FUSERID and FPHONE_SHA!=@FPHONE_SHA and FUSERID!=0 and FUSERID is not null  and FPHONE!=' ' and FPHONE is not null";
                }

                // Each item adds four statements in a fixed order, so 250 items produce 1000
                // statements in one batch.
                foreach (UserMapInfo item in UserMapInfoList)
                {
                    string phoneSHA = string.Empty;
                    List<SqlParam> paramList = new List<SqlParam>();
                    paramList.Add(new SqlParam("@FOPENID", KDDbType.AnsiString, item.OpenId));

                    if (userOptionConfig.UserPhoneEncry)
                    {
                        // The hash is computed once per item and reused in the third statement's
                        // parameters.
                        phoneSHA = AesEncrypUtils.GetSha256Hash(item.Phone);
                        paramList.Add(new SqlParam("@FPHONE_SHA", KDDbType.AnsiString, phoneSHA));
                    }
                    else
                    {
                        paramList.Add(new SqlParam("@FPHONE", KDDbType.AnsiString, item.Phone));
                    }

                    SqlObject sql = new SqlObject(SQL_PhoneNumNotEq, paramList);
                    batchMap.Add(sql);

                    List<SqlParam> params02 = new List<SqlParam>();
                    params02.Add(new SqlParam("@FOPENID", KDDbType.AnsiString, item.OpenId));
                    params02.Add(new SqlParam("@FUSERID", KDDbType.Int64, item.UserId));
                    SqlObject sql02 = new SqlObject(SQL_FUSERIDNotEq, params02);
                    batchMap.Add(sql02);

                    List<SqlParam> params03 = new List<SqlParam>();
                    if (userOptionConfig.UserPhoneEncry)
                    {
                        params03.Add(new SqlParam("@FPHONE_SHA", KDDbType.AnsiString, phoneSHA));
                    }
                    else
                    {
                        params03.Add(new SqlParam("@FPHONE", KDDbType.AnsiString, item.Phone));
                    }

                    params03.Add(new SqlParam("@FUSERID", KDDbType.Int64, item.UserId));
                    SqlObject sql03 = new SqlObject(SQL_FPHONENotEq, params03);
                    batchMap.Add(sql03);

                    List<SqlParam> params04 = new List<SqlParam>();
                    params04.Add(new SqlParam("@FOPENID", KDDbType.AnsiString, item.OpenId));
                    SqlObject sql04 = new SqlObject(SQL_PHONENotExists, params04);
                    batchMap.Add(sql04);
                }

                // All deletes run in one batch after the loop; an empty input list sends an empty
                // batch.
                DBUtils.ExecuteBatch(ctx, batchMap);
            }
            catch (Exception ex)
            {
                // The original exception is logged in full, then replaced by a new exception
                // carrying the localized prefix and the original message, so callers see only the
                // message text.
                string errorMsg = ResManager.LoadKDString("删除用户映射信息失败，失败原因：", "002002030037333", SubSystemType.BASE) + System.Environment.NewLine + ex.Message;
                Logger.Error("BOS DeleteErrorXunTongUserMap", ex.Message, ex);
                throw new Exception(errorMsg);
            }
        }

        /// <summary>
        /// 同步云之家用户数据
        /// </summary>
        public void UpdateXunTongUserMap(Context ctx, List<UserMapInfo> UserMapInfoList)
        {
            // Incoming items are split into those whose user already has a map row, which are
            // updated, and those with none, which are inserted.
            List<UserMapInfo> updatingList = new List<UserMapInfo>();
            List<UserMapInfo> addingList = new List<UserMapInfo>();
            long[] userIds = UserMapInfoList.Select(a => a.UserId).ToArray();
            // An empty list returns before any database work.
            if (userIds.Length <= 0)
            {
                return;
            }
            //先更新FUser表的FPhone字段
            this.UpdateXunTongUserPhone(ctx, UserMapInfoList);
            // The fragment is used as derived table B joined by user id.
            string strInnerSql = StringUtils.GetSqlWithCardinality(userIds.Distinct().Count(), "@FUSERID", 1, true);

            // The right join returns one row per requested user id; when the user has no map row,
            // FUSERID and FOPENID come back empty and the first column, aliased FPHONE, holds the
            // requested id itself.
            string strSQL = "SELECT B.FID FPHONE ,A.FUSERID FUSERID,A.FOPENID FOPENID FROM T_SEC_XTuserMap A RIGHT JOIN " + strInnerSql + " B ON A.FUSERID=B.FID";
            List<EncryptFieldInfo> encryptFieldInfoList = new UserService().SetIsNeedEncry(ctx, new List<string>() { "FPHONE" });
            List<SqlParam> paramList = new List<SqlParam>() { new SqlParam("@FUSERID", KDDbType.udt_inttable, userIds.Distinct().ToArray()) };
            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, strSQL, paramList, encryptFieldInfoList))
            {
                while (reader.Read())
                {
                    // The key concatenates the two map columns, so it is empty only when the user
                    // had no map row.
                    var key = string.Format("{0}{1}", DBReaderUtils.GetString(reader, "FUSERID"), DBReaderUtils.GetString(reader, "FOPENID"));

                    if (string.IsNullOrEmpty(key))
                    {
                        // The first column carries the requested user id, so the matching input
                        // item is found by that id; with duplicate ids in the input, the first
                        // item wins.
                        addingList.Add(UserMapInfoList.Where(a => a.UserId == reader.GetInt64(0)).FirstOrDefault());
                        continue;
                    }
                    // A user id with several map rows is added once per row.
                    updatingList.Add(UserMapInfoList.Where(a => a.UserId == reader.GetInt64(0)).FirstOrDefault());
                }
            }

            //判断手机号是否加密
            UserOptionConfig userOptionConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);

            List<SqlObject> batchList = new List<SqlObject>();
            // Both update branches issue the same statement, keyed by FUSERID, and differ only in
            // how the FPHONE parameter is built.
            if (updatingList.Count > 0)
            {
                //加密
                if (userOptionConfig.UserPhoneEncry)
                {
                    foreach (var item in updatingList)
                    {
                        // FPHONE_SHA is written in both modes, so hashes are already present if
                        // encryption is later switched on.
                        var phoneSHA = AesEncrypUtils.GetSha256Hash(item.Phone);

                        string strUpdateSql = "UPDATE T_SEC_XTuserMap SET FUSERID=@FUSERID,FOPENID=@FOPENID,FUSERNAME=@FUSERNAME,FURL=@FURL,FUSERTYPE=@FUSERTYPE,FPHONE=@FPHONE,FPHONE_SHA=@FPHONE_SHA WHERE FUSERID=@FUSERID";
                        List<SqlParam> paramUpdateList = new List<SqlParam>();
                        paramUpdateList.Add(new SqlParam("@FUSERID", KDDbType.Int64, item.UserId));
                        paramUpdateList.Add(new SqlParam("@FOPENID", KDDbType.String, item.OpenId));
                        paramUpdateList.Add(new SqlParam("@FUSERNAME", KDDbType.String, item.UserName));
                        paramUpdateList.Add(new SqlParam("@FURL", KDDbType.String, item.PhotoUrl));
                        paramUpdateList.Add(new SqlParam("@FUSERTYPE", KDDbType.String, item.UserType));
                        // In encrypted mode FPHONE is sent through CreateEncyrptSqlParam rather
                        // than as a plain parameter.
                        paramUpdateList.Add(SqlParam.CreateEncyrptSqlParam(new EncryptFieldInfo("@FPHONE"), KDDbType.AnsiString, item.Phone));
                        paramUpdateList.Add(new SqlParam("@FPHONE_SHA", KDDbType.String, phoneSHA));

                        var sqlUpdate = new SqlObject(strUpdateSql, paramUpdateList);
                        batchList.Add(sqlUpdate);
                    }
                }
                else
                {
                    foreach (var item in updatingList)
                    {
                        var phoneSHA = AesEncrypUtils.GetSha256Hash(item.Phone);

                        string strUpdateSql = "UPDATE T_SEC_XTuserMap SET FUSERID=@FUSERID,FOPENID=@FOPENID,FUSERNAME=@FUSERNAME,FURL=@FURL,FUSERTYPE=@FUSERTYPE,FPHONE=@FPHONE,FPHONE_SHA=@FPHONE_SHA WHERE FUSERID=@FUSERID";
                        List<SqlParam> paramUpdateList = new List<SqlParam>();
                        paramUpdateList.Add(new SqlParam("@FUSERID", KDDbType.Int64, item.UserId));
                        paramUpdateList.Add(new SqlParam("@FOPENID", KDDbType.String, item.OpenId));
                        paramUpdateList.Add(new SqlParam("@FUSERNAME", KDDbType.String, item.UserName));
                        paramUpdateList.Add(new SqlParam("@FURL", KDDbType.String, item.PhotoUrl));
                        paramUpdateList.Add(new SqlParam("@FUSERTYPE", KDDbType.String, item.UserType));
                        paramUpdateList.Add(new SqlParam("@FPHONE", KDDbType.AnsiString, item.Phone));
                        paramUpdateList.Add(new SqlParam("@FPHONE_SHA", KDDbType.String, phoneSHA));

                        var sqlUpdate = new SqlObject(strUpdateSql, paramUpdateList);
                        batchList.Add(sqlUpdate);
                    }
                }
            }

            if (addingList.Count > 0)
            {
                // Ids are reserved for every item in the adding list, but items without an open id
                // are skipped below and do not consume one.
                var ids = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_SEC_XTUSERMAP", addingList.Count);
                // The index advances only when an insert is queued, so inserted rows take
                // consecutive ids from the start of the reserved block.
                int i = 0;

                //加密
                if (userOptionConfig.UserPhoneEncry)
                {
                    foreach (var item in addingList)
                    {
                        // Users with no open id are not inserted, since the mapping would have
                        // nothing on the Yunzhijia side.
                        if (!string.IsNullOrWhiteSpace(item.OpenId))
                        {
                            var phoneSHA = AesEncrypUtils.GetSha256Hash(item.Phone);

                            string strInsertSql = "INSERT INTO T_SEC_XTuserMap (FID,FOPENID,FPHONE,FUSERID,FUSERNAME,FURL,FUSERTYPE,FPHONE_SHA) values(@FID,@FOPENID,@FPHONE,@FUSERID,@FUSERNAME,@FURL,@FUSERTYPE,@FPHONE_SHA)";
                            List<SqlParam> paramInsertList = new List<SqlParam>();
                            paramInsertList.Add(new SqlParam("@FID", KDDbType.Int32, ids[i]));
                            paramInsertList.Add(new SqlParam("@FOPENID", KDDbType.String, item.OpenId));
                            paramInsertList.Add(SqlParam.CreateEncyrptSqlParam(new EncryptFieldInfo("@FPHONE"), KDDbType.AnsiString, item.Phone));
                            paramInsertList.Add(new SqlParam("@FUSERID", KDDbType.Int64, item.UserId));
                            paramInsertList.Add(new SqlParam("@FUSERNAME", KDDbType.String, item.UserName));
                            paramInsertList.Add(new SqlParam("@FURL", KDDbType.String, item.PhotoUrl));
                            paramInsertList.Add(new SqlParam("@FUSERTYPE", KDDbType.String, item.UserType));
                            paramInsertList.Add(new SqlParam("@FPHONE_SHA", KDDbType.String, phoneSHA));

                            var sqlInsert = new SqlObject(strInsertSql, paramInsertList);
                            batchList.Add(sqlInsert);
                            i++;
                        }
                    }
                }
                else
                {
                    foreach (var item in addingList)
                    {
                        if (!string.IsNullOrWhiteSpace(item.OpenId))
                        {
                            var phoneSHA = AesEncrypUtils.GetSha256Hash(item.Phone);

                            string strInsertSql = "INSERT INTO T_SEC_XTuserMap (FID,FOPENID,FPHONE,FUSERID,FUSERNAME,FURL,FUSERTYPE,FPHONE_SHA) values(@FID,@FOPENID,@FPHONE,@FUSERID,@FUSERNAME,@FURL,@FUSERTYPE,@FPHONE_SHA)";
                            List<SqlParam> paramInsertList = new List<SqlParam>();
                            paramInsertList.Add(new SqlParam("@FID", KDDbType.Int32, ids[i]));
                            paramInsertList.Add(new SqlParam("@FOPENID", KDDbType.String, item.OpenId));
                            paramInsertList.Add(new SqlParam("@FPHONE", KDDbType.AnsiString, item.Phone));
                            paramInsertList.Add(new SqlParam("@FUSERID", KDDbType.Int64, item.UserId));
                            paramInsertList.Add(new SqlParam("@FUSERNAME", KDDbType.String, item.UserName));
                            paramInsertList.Add(new SqlParam("@FURL", KDDbType.String, item.PhotoUrl));
                            paramInsertList.Add(new SqlParam("@FUSERTYPE", KDDbType.String, item.UserType));
                            paramInsertList.Add(new SqlParam("@FPHONE_SHA", KDDbType.String, phoneSHA));

                            var sqlInsert = new SqlObject(strInsertSql, paramInsertList);
                            batchList.Add(sqlInsert);
                            i++;
                        }
                    }
                }
            }

            // Updates and inserts run together in one batch, and only when there is something to
            // send.
            if (batchList.Count > 0)
            {
                DBExtendUtils.ExecuteBatch(ctx, batchList);
            }
        }

        /// <summary>
        /// 更新XunTongMap表的手机信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userMapInfoList"></param>
        private void UpdateXunTongUserPhone(Context ctx, List<UserMapInfo> userMapInfoList)
        {
            try
            {
                // An empty list returns without reading the configuration.
                if (userMapInfoList.Count <= 0)
                {
                    return;
                }
                List<SqlObject> sqlObjectList = new List<SqlObject>();
                //判断手机号是否加密
                UserOptionConfig userOptionConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
                // Matches rows by FUSERID only, so every map row of that user gets the new phone
                // and hash.
                string sqlUpdatePhone = string.Format(@"update T_SEC_XTuserMap set FPHONE=@FPHONE,FPHONE_SHA=@FPHONE_SHA where FUSERID=@FUSERID ");
                foreach (var item in userMapInfoList)
                {
                    //排除未同步到YZJ的人员，或未获取到手机号的人员
                    if (item.UserId == 0 || ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.Phone))
                    {
                        continue;
                    }

                    //SHA 加密
                    string phoneSHA = AesEncrypUtils.GetSha256Hash(item.Phone);
                    List<SqlParam> paramList = new List<SqlParam>();
                    if (userOptionConfig.UserPhoneEncry)
                    {
                        paramList.Add(SqlParam.CreateEncyrptSqlParam(new EncryptFieldInfo("@FPHONE"), KDDbType.AnsiString, item.Phone));
                    }
                    else
                    {
                        paramList.Add(new SqlParam("@FPHONE", KDDbType.String, item.Phone));
                    }

                    paramList.Add(new SqlParam("@FPHONE_SHA", KDDbType.String, phoneSHA));
                    paramList.Add(new SqlParam("@FUSERID", KDDbType.Int64, item.UserId));
                    SqlObject sqlObject = new SqlObject(sqlUpdatePhone, paramList);
                    sqlObjectList.Add(sqlObject);
                }
                if (sqlObjectList.Count > 0)
                {
                    // The batch is sent only when at least one user qualified.
                    DBExtendUtils.ExecuteBatch(ctx, sqlObjectList);
                }
            }
            catch (Exception ex)
            {
                //这个异常不抛出去，内部消化
                Logger.Error("BOS UpdateXunTongUserPhone", ex.Message, ex);
            }
        }

        /// <summary>
        /// 同步签名和头像
        /// </summary>
        public void UpdateXunTongUserMap(Context ctx, Dictionary<string, string> openIDAndPhoneList)
        {
            // Keys are open ids and values are phone numbers; an empty dictionary returns at once.
            if (openIDAndPhoneList.Count <= 0)
            {
                return;
            }
            List<UserMapInfo> userMapInfoList = new List<UserMapInfo>();
            UserMapInfo userMapInfo = new UserMapInfo();
            List<SqlParam> paramList = new List<SqlParam>();

            // The distinct phone values form the table parameter joined against the user table.
            string strInnerWhile = StringUtils.GetSqlWithCardinality(openIDAndPhoneList.Values.Distinct().Count(), "@FPHONE", 2, true);
            paramList.Add(new SqlParam("@FPHONE", KDDbType.udt_varchartable, openIDAndPhoneList.Values.Distinct().ToArray()));

            List<EncryptFieldInfo> encryptFieldInfoList = new UserService().SetIsNeedEncry(ctx, new List<string>() { "FPHONE" });

            // The right join yields one row per requested phone; phones with no matching user come
            // back with a null FUSERID and are skipped in the loop below.
            string strSQL = "SELECT FUSERID ,FPHONE FROM T_SEC_USER A RIGHT JOIN " + strInnerWhile + " B ON A.FPHONE=B.FID";
            Dictionary<string, string> phoneBySHA = new Dictionary<string, string>();

            //判断手机号是否加密
            UserOptionConfig userOptionConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            // In encrypted mode the stored phone cannot be compared directly, so both the
            // parameter and the join switch to the hash column, and the query's second column
            // returns the hash from B.
            if (userOptionConfig.UserPhoneEncry)
            {
                //加密
                paramList.Clear();
                strInnerWhile = StringUtils.GetSqlWithCardinality(openIDAndPhoneList.Values.Distinct().Count(), "@FPHONE_SHA", 2, true);
                strSQL = "select  A.FUSERID,B.FID as FPHONE  from T_SEC_USER A RIGHT JOIN " + strInnerWhile + " B ON A.FPHONE_SHA=B.FID";

                //加密
                var phoneSHAList = new YunZhiJiaService().GetPhoneSHA(openIDAndPhoneList.Values.Distinct().ToList());
                // The parameter list is rebuilt, so only the hash table parameter is sent in this
                // mode.
                paramList.Add(new SqlParam("@FPHONE_SHA", KDDbType.udt_varchartable, phoneSHAList.Distinct()));
                // The rows carry the hash; each is read back as the phone it was made from.
                phoneBySHA = openIDAndPhoneList.Values.Distinct().Where(v => !string.IsNullOrEmpty(v)).ToDictionary(v => v.GetSha256Hash());
            }

            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, strSQL, paramList, encryptFieldInfoList))
            {
                while (reader.Read())
                {
                    // Rows with no user or a blank value in the second column get no mapping.
                    if (!reader.IsDBNull(0) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(reader.GetValue(1))))
                    {
                        userMapInfo = new UserMapInfo();
                        userMapInfo.UserId = reader.GetInt32(0);
                        string phone = reader.GetString(1);
                        string plainPhone;
                        // In plain mode the dictionary is empty and the phone read from the row is
                        // used unchanged.
                        if (phoneBySHA.TryGetValue(phone, out plainPhone))
                        {
                            phone = plainPhone;
                        }
                        userMapInfo.Phone = phone;
                        // The open id is the first dictionary key whose phone equals this one; if
                        // two open ids share a phone, the first one found is used for every user
                        // with that phone.
                        userMapInfo.OpenId = openIDAndPhoneList.Where(a => a.Value == phone).FirstOrDefault().Key;
                        userMapInfoList.Add(userMapInfo);
                    }
                }
                reader.Close();
            }
            if (userMapInfoList.Count > 0)
            {
                // Only resolved pairs are passed on, so phones with no matching user are dropped
                // before the map is written.
                UpdateXunTongUserMap(ctx, userMapInfoList);
            }
        }

        #endregion

        #region 删除云之家USER
        /// <summary>
        /// 删除云之家映射表的所有数据
        /// </summary>
        /// <param name="ctx"></param>
        public void DeleteXunTongUserMap(Context ctx)
        {
            // Removes every mapping row with no filter; ImportUsers calls this first when a full
            // reimport is requested.
            string strSQL = "DELETE FROM T_SEC_XTuserMap ";
            DBUtils.Execute(ctx, strSQL);
        }

        #endregion

        #region 用户选择导入功能
        /// <summary>
        /// 根据部门xunTongid 查找该部门的用户列表（分页）
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="deptID">根据云之家部门ID查找</param>
        /// <param name="currentCount">请求查询的起始位置</param>
        /// <param name="queryCount">请求查询的数量</param>
        /// <returns></returns>
        public DynamicObjectCollection GetMoreXTUserByDeptId(Context ctx, string deptID, int currentCount, int queryCount)
        {
            // Rows are numbered by FUSERID and filtered on both inclusive bounds, so currentCount
            // 1 and queryCount 20 select rowids 1 through 21, while queryCount -1 turns the paging
            // filter off.
            string sql = $@"SELECT FUSERID,FNAME,FDeptName,FDeptId
                                            FROM   (
                                                       SELECT FUSERID,
                                                              a.FNAME        FNAME,
                                                              c.FNAME        FDeptName,
                                                              c.FID          FDeptId,
                                                              rowid=ROW_NUMBER() OVER(ORDER BY FUSERID) 
                                                       FROM   t_sec_user  AS a
                                                              INNER JOIN T_SEC_XTuserMap b
                                                                   ON  a.FUSERID = b.FUSERID
                                                              LEFT JOIN T_SEC_USERGROUP_l c
                                                                   ON  a.FPRIMARYGROUP = c.FID
                                                       WHERE  c.FID {(string.IsNullOrEmpty(deptID) ? "IS NULL" : "= @FDEPTID")}) T {(queryCount == -1 ? "" : $"WHERE rowid BETWEEN {currentCount} AND {queryCount + currentCount}")}";

            // The department parameter is only sent when the query text references it.
            SqlParam[] sqlParams = string.IsNullOrEmpty(deptID) ? new SqlParam[0] : new SqlParam[] { new SqlParam("@FDEPTID", KDDbType.AnsiString, deptID) };
            DynamicObjectCollection data = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, sqlParams);
            return data;
        }

        /// <summary>
        /// 获取全部云之家部门
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetXTDeptList(Context ctx)
        {
            // Lists each department that has at least one mapped user; users with no group
            // contribute a row with null name and id.
            string sql = $@"SELECT DISTINCT 
                                   c.FNAME        FDeptName,
                                   c.FID FDeptId
                            FROM   t_sec_user  AS a
                                   INNER JOIN T_SEC_XTuserMap b
                                        ON  a.FUSERID = b.FUSERID
                                   LEFT JOIN T_SEC_USERGROUP_l c
                                        ON  a.FPRIMARYGROUP = c.FID
                             ";

            DynamicObjectCollection data = DBUtils.ExecuteDynamicObject(ctx, sql);
            return data;
        }

        /// <summary>
        /// 查找指定用户列表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userids"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetXTUserListByUserIDs(Context ctx, List<int> userids)
        {
            // Returns null, not an empty collection, when no ids are given.
            if (userids.Count <= 0)
            {
                return null;
            }

            string sqlParameterFilter = StringUtils.GetSqlWithCardinality(userids.Distinct().Count(), "@FID", 1, false);

            // Only users whose map row has a non-blank phone are returned, along with their
            // department and open id.
            string sql = string.Format(@"SELECT a.FUSERID,
       a.FNAME        FNAME,
       c.FNAME        FDeptName,
       B.FOPENID      FOPENID,
       c.FID FDeptId
FROM   t_sec_user  AS a
       INNER JOIN T_SEC_XTuserMap b
            ON  a.FUSERID = b.FUSERID
       LEFT JOIN T_SEC_USERGROUP_l c
            ON  a.FPRIMARYGROUP = c.FID
WHERE  b.FPHONE!=' ' and b.FPHONE is not null and EXISTS ({0} WHERE b.FID=a.FUSERID) ", sqlParameterFilter);

            DynamicObjectCollection data = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, new SqlParam("@FID", KDDbType.udt_inttable, userids.Distinct().ToArray()));
            return data;
        }

        /// <summary>
        /// 根据用户ID获取云之家用户映射
        /// </summary>
        [Obsolete("接口UserId类型不正确，需要使用Long型 使用接口GetUserMapByLongUserId")]
        public List<UserMapInfo> GetUserMapByUserId(Context ctx, List<int> userids)
        {
            // Both calls build objects whose results are not used here; the phone is returned as
            // read from the map table.
            ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            new FieldEncryptionHelper(ctx);
            List<UserMapInfo> userMapInfoList = new List<UserMapInfo>();
            UserMapInfo userMapInfo = null;
            // A null or empty list returns an empty list.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(userids) || userids.Count == 0)
            {
                return userMapInfoList;
            }

            string strInnerWhile = StringUtils.GetSqlWithCardinality(userids.Distinct().Count(), "@FUSERID", 1, false);
            string strSQL = @" SELECT tsu.FOPENID,tsx.FUSERID,tsx.FNAME,tsu.FPHONE,tsu.FURL,tsu.FUSERTYPE FROM T_SEC_XTuserMap tsu  JOIN 
                            (SELECT FUSERID ,FNAME FROM T_SEC_USER WHERE EXISTS (" + strInnerWhile + @" WHERE b.FID=FUSERID)) tsx
                            ON tsu.FUSERID = tsx.FUSERID ";
            List<EncryptFieldInfo> encryptFieldInfoList = new UserService().SetIsNeedEncry(ctx, new List<string>() { "FPHONE" });
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FUSERID", KDDbType.udt_inttable, userids.Distinct().ToArray()));

            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, strSQL, paramList, encryptFieldInfoList))
            {
                while (reader.Read())
                {
                    // A user id that matches several map rows is kept once, with the values of the
                    // first row read.
                    if (!userMapInfoList.Exists(a => a.UserId == DBReaderUtils.GetInt(reader, "FUSERID")))
                    {
                        userMapInfo = new UserMapInfo();
                        userMapInfo.UserId = DBReaderUtils.GetInt(reader, "FUSERID");
                        userMapInfo.Phone = DBReaderUtils.GetString(reader, "FPHONE");
                        userMapInfo.OpenId = DBReaderUtils.GetString(reader, "FOPENID");
                        userMapInfo.UserName = DBReaderUtils.GetString(reader, "FNAME");
                        userMapInfo.PhotoUrl = DBReaderUtils.GetString(reader, "FURL");
                        userMapInfo.UserType = DBReaderUtils.GetString(reader, "FUSERTYPE");
                        userMapInfoList.Add(userMapInfo);
                    }
                }
            }
            return userMapInfoList;
        }

        /// <summary>
        /// 根据用户ID（Long型）获取云之家用户映射
        /// </summary>
        public List<UserMapInfo> GetUserMapByLongUserId(Context ctx, List<long> userids)
        {
            // As in the int version, these two calls produce values that are not used afterwards.
            ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            new FieldEncryptionHelper(ctx);
            List<UserMapInfo> userMapInfoList = new List<UserMapInfo>();
            UserMapInfo userMapInfo = null;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(userids) || userids.Count == 0)
            {
                return userMapInfoList;
            }

            // The long ids are passed in an integer table parameter, the same way as in the int
            // version.
            string strInnerWhile = StringUtils.GetSqlWithCardinality(userids.Distinct().Count(), "@FUSERID", 1, false);
            string strSQL = @" SELECT tsu.FOPENID,tsx.FUSERID,tsx.FNAME,tsu.FPHONE,tsu.FURL,tsu.FUSERTYPE FROM T_SEC_XTuserMap tsu  JOIN 
                            (SELECT FUSERID ,FNAME FROM T_SEC_USER WHERE EXISTS (" + strInnerWhile + @" WHERE b.FID=FUSERID)) tsx
                            ON tsu.FUSERID = tsx.FUSERID ";
            List<EncryptFieldInfo> encryptFieldInfoList = new UserService().SetIsNeedEncry(ctx, new List<string>() { "FPHONE" });
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FUSERID", KDDbType.udt_inttable, userids.Distinct().ToArray()));

            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, strSQL, paramList, encryptFieldInfoList))
            {
                while (reader.Read())
                {
                    if (!userMapInfoList.Exists(a => a.UserId == DBReaderUtils.GetInt(reader, "FUSERID")))
                    {
                        userMapInfo = new UserMapInfo();
                        // If the user id text does not parse, TryParse overwrites this initial
                        // value with 0, so such a row gets UserId 0.
                        long userId = -2L;
                        string strUserId = DBReaderUtils.GetString(reader, "FUSERID");
                        long.TryParse(strUserId, out userId);
                        userMapInfo.UserId = userId;
                        userMapInfo.Phone = DBReaderUtils.GetString(reader, "FPHONE");
                        userMapInfo.OpenId = DBReaderUtils.GetString(reader, "FOPENID");
                        userMapInfo.UserName = DBReaderUtils.GetString(reader, "FNAME");
                        userMapInfo.PhotoUrl = DBReaderUtils.GetString(reader, "FURL");
                        userMapInfo.UserType = DBReaderUtils.GetString(reader, "FUSERTYPE");
                        userMapInfoList.Add(userMapInfo);
                    }
                }
            }
            return userMapInfoList;
        }
        #endregion

        #region 云之家给K/3Cloud发会议信息

        /// <summary>
        /// 云之家发起会议给选择的人员
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="deptIds">选择的云之家用户部门</param>
        /// <param name="userids">选择的云之家用户集合</param>
        /// <param name="meetingSender">会议发起人</param>
        /// <param name="meetingMsg">会议信息</param>
        /// <returns></returns>
        public bool SendMeetingToXTUser(Context ctx, string deptIds, string userids, string meetingSender, string meetingMsg)
        {
            try
            {
                #region 参数-会议信息相关处理 

                // The trailing comma is removed so the sender can be appended with a single
                // separator.
                string selectUserIDs = userids.TrimEnd(',');//需要选择的云之家用户

                //根据发送会议信息的发送者名称，查找对应发送者的ID

                var temp_ID = DBUtils.ExecuteScalar<string>(ctx, "SELECT FUSERID FROM T_SEC_USER WHERE FNAME=@FNAME", null, new SqlParam("@FNAME", KDDbType.String, meetingSender));
                //将发送者自己加入接收人员

                if (!string.IsNullOrEmpty(temp_ID))
                {
                    // The presence test is a substring search over the comma-joined id text.
                    selectUserIDs += selectUserIDs.Contains(temp_ID) ? "" : "," + temp_ID;
                }

                //会议信息变更
                string[] arraymeetingMessage = meetingMsg.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                List<string> m_MessageList = new List<string>();

                #region 参数示例

                //预约会议 会议时间：2019-1-7 08:53 ~ 2019-1-7 09:53,会议地点:深大园区,会议主题:http接口测试,会议内容:测试内容

                /* 会议内容拆分为四部分：
                 * 会议时间：2019-1-7 08:53 ~ 2019-1-7 09:53,
会议地点:深大园区,
会议主题:http接口测试,
会议内容:测试内容*/

                #endregion

                //只获取会议的参数，到程序规定的参数顺序
                for (int i = 0; i < arraymeetingMessage.Length; i++)
                {
                    // Each part keeps only the text after its first ':'; a part without ':' throws
                    // here and the outer catch returns false.
                    m_MessageList.Add(arraymeetingMessage[i].Split(new char[] { ':' }, 2)[1]);
                }

                //会议标题
                string messageTitle = ResManager.LoadKDString("请于", "002002030026844", SubSystemType.BASE) + m_MessageList[0] + ResManager.LoadKDString("在", "002002030026845", SubSystemType.BASE) + m_MessageList[1] + ResManager.LoadKDString("参加主题为", "002002030026850", SubSystemType.BASE) + "\"" + m_MessageList[2] + "\"" + ResManager.LoadKDString("的会议", "002002030026846", SubSystemType.BASE);
                #endregion

                #region 跳转参数相关处理
                //如果没有取到应用访问地址参数，则重取，如果取到则不再去读取
                if (string.IsNullOrEmpty(fCloudServiceHost))
                {
                    SystemParameterService _syservice = new SystemParameterService();
                    DynamicObject syparameter = _syservice.Load(ctx, 0, 0, "BOS_XunTongConfig", 0, true);
                    if (syparameter != null)
                    {
                        fCloudServiceHost = (syparameter["FCloudServiceHost"] ?? "").ToString();
                    }
                }

                // Only the sender name is URL-encoded; the other values go into the query string
                // as given.
                string parameterString = "sender=" + System.Web.HttpUtility.UrlEncode(meetingSender) + "&userids=" + userids + "&time=" + m_MessageList[0] + "&place=" + m_MessageList[1] + "&topid=" + m_MessageList[2] + "&content=" + m_MessageList[3];
                var xuntongMessage = ServiceHelper.GetService<IXunTongService>();
                // Recipients are the sender-extended id list split on commas, and the link points
                // at the meeting page under the configured host with the trailing slash removed.
                xuntongMessage.SendSingleMessage(ctx,
                    ResManager.LoadKDString("您有新的会议邀请", "002002030026847", SubSystemType.BASE),//left text
                    messageTitle,//right text
                    DateTime.Now.ToLongDateString(),//time
                    new List<string>(selectUserIDs.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)),//云之家user ID
                    "YOUR_XT_APP_ID",//APPID
                    fCloudServiceHost.TrimEnd('/') + "/lightapps/bas/meeting/sendhuiyi.html?isstatic=true&" + parameterString,//url
                    "",//图片路径
                    "YOUR_XT_SECRET_KEY",//secretkey  另外注意该页面使用的类别是图片，要提前放到云之家文档中去
                    false);

                Logger.Info("BOS-SendMeetingAppForMobile", (fCloudServiceHost.TrimEnd('/') + "/lightapps/bas/meeting/sendhuiyi.html?isstatic=true&" + parameterString));//写日志方式 ;
                // Returns true once the send call returns; any exception before that is logged and
                // turns into false.
                return true;

                #endregion
            }
            catch (Exception ex)
            {
                Logger.Error("BOS-SendMeetingAppForMobile", ex.Message, ex);
                return false;
            }
        }

        #endregion

        #region 云之家用户同步配置
        /// <summary>
        /// Returns false only when the FNoSyncUserAmount parameter exists and parses as true; a
        /// missing user model, missing parameter or unparsable value all give true.
        /// </summary>
        public bool IsSyncUserAmount(Context ctx)
        {
            string strParameterName = "FNoSyncUserAmount";//云之家同步用户数量到OA
            IUserParameterService _userParameterService = ServiceFactory.GetService<IUserParameterService>(ctx);
            FormMetadata _userMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User") as FormMetadata;
            if (_userMetadata == null)
            {
                return true;//没有找到用户模型就返回true
            }
            string parameterObjId = _userMetadata.BusinessInfo.GetForm().ParameterObjectId;
            FormMetadata _parameterMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, parameterObjId) as FormMetadata;
            DynamicObject _parameter = _userParameterService.Load(ctx, _parameterMetadata.BusinessInfo, FormConst.AdministratorID, "SEC_User", "UserParameter");
            bool returnBoolConfig;

            if (_parameter.DynamicObjectType.Properties.Contains(strParameterName) && _parameter[strParameterName] != null)
            {
                if (bool.TryParse(_parameter[strParameterName].ToString(), out returnBoolConfig))
                {
                    if (returnBoolConfig)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 判断是否允许添加新注册用户
        /// </summary>
        public bool IsAddNewRegUser(Context ctx)
        {
            // The configuration file setting is checked first and can refuse on its own, before
            // any parameter is read.
            bool isAddNewUser = KDConfiguration.Current.IsAddNewRegUser;//根据配置文件判断是否允许添加新注册用户

            //配置文件不允许添加新注册用户，则直接返回不允许添加新注册用户
            if (!isAddNewUser)
            {
                return false;
            }

            string strParameterName = "FNoAddNewRegUser";//云之家新注册用户是否同步到OA(OA用户新增审批权限)
            IUserParameterService _userParameterService = ServiceFactory.GetService<IUserParameterService>(ctx);
            FormMetadata _userMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User") as FormMetadata;
            if (_userMetadata == null)
            {
                // Here a missing user model refuses, which is the opposite default from
                // IsSyncUserAmount.
                return false;//找不到元数据时，则不允许新增云之家注册用户
            }
            string parameterObjId = _userMetadata.BusinessInfo.GetForm().ParameterObjectId;
            FormMetadata _parameterMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, parameterObjId) as FormMetadata;
            DynamicObject _parameter = _userParameterService.Load(ctx, _parameterMetadata.BusinessInfo, FormConst.AdministratorID, "SEC_User", "UserParameter");
            bool returnBoolConfig;

            // A FNoAddNewRegUser value that parses as true refuses; a missing or unparsable value
            // allows.
            if (_parameter.DynamicObjectType.Properties.Contains(strParameterName) && _parameter[strParameterName] != null)
            {
                if (bool.TryParse(_parameter[strParameterName].ToString(), out returnBoolConfig))
                {
                    if (returnBoolConfig)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 同步云之家用户参数
        /// </summary>
        public UserOptionConfig GetUserOperationConfig(Context ctx)
        {
            // Encryption defaults to off and stays off when the parameter is missing or cannot be
            // parsed.
            UserOptionConfig userOptionConfig = new UserOptionConfig();
            userOptionConfig.UserPhoneEncry = false;//手机号加密配置

            //先检查缓存取改参数是否有缓存
            string paramKey = "GetIsNeedEncry";
            string paramSubKey = ctx.DBId;
            //将获取DBID的数据转换成返回值即可
            object cachedConfig = CacheUtil.GetCache(ctx.GetAreaCacheKey(), paramKey, paramSubKey);
            if (null != cachedConfig)
            {
                // The cached object is returned directly, so every caller within the twenty
                // minutes shares the same instance.
                userOptionConfig = cachedConfig as UserOptionConfig;//如果能获取到，则返回缓存值
                return userOptionConfig;
            }

            string strParameterName = "FUserPhoneEncry";//用户手机号加密
            IUserParameterService userParameterService = ServiceFactory.GetService<IUserParameterService>(ctx);
            string parameterFormId = "Sec_UserOption";
            FormMetadata loadSecUserMetaData = ServiceFactory.GetMetaDataService(ctx).Load(ctx, parameterFormId) as FormMetadata;
            // The parameters are loaded for the administrator, so the flag applies to all users of
            // the database.
            DynamicObject _parameter = userParameterService.Load(ctx, loadSecUserMetaData.BusinessInfo, FormConst.AdministratorID, "SEC_User", "UserParameter");
            bool returnBoolConfig;
            if (_parameter.DynamicObjectType.Properties.Contains(strParameterName) && _parameter[strParameterName] != null && bool.TryParse(_parameter[strParameterName].ToString(), out returnBoolConfig))
            {
                userOptionConfig.UserPhoneEncry = returnBoolConfig;
            }

            //添加缓存，过期时间设定到20分
            CacheUtil.SetCache(ctx.GetAreaCacheKey(), paramKey, paramSubKey, userOptionConfig, new TimeSpan(0, 20, 0));
            return userOptionConfig;
        }

        /// <summary>
        /// 云之家同步账户配置
        /// </summary>
        public YunZhijiaUserConfig GetXunTongUserConfig(Context ctx)
        {
            YunZhijiaUserConfig yzjUserConfig = new YunZhijiaUserConfig();
            string strParameterName_1 = "FNoAddUserToYZJ";
            string strParameterName_2 = "FAllowForbiddenUser";
            IUserParameterService _userParameterService = ServiceFactory.GetService<IUserParameterService>(ctx);
            FormMetadata _userMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User") as FormMetadata;
            // Without the user model, adding users is allowed and status changes are not.
            if (_userMetadata == null)
            {
                yzjUserConfig.addUser = true;//云之家同步账户选项不允许添加用户到云之家(0表示可以，1表示不可以)
                yzjUserConfig.changeForbiddenUser = false;//云之家同步账户选项允许更改（启用禁用）用户状态(0表示可以，1表示不可以)
                return yzjUserConfig;
            }
            string parameterObjId = _userMetadata.BusinessInfo.GetForm().ParameterObjectId;
            FormMetadata _parameterMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, parameterObjId) as FormMetadata;
            DynamicObject _parameter = _userParameterService.Load(ctx, _parameterMetadata.BusinessInfo, FormConst.AdministratorID, "SEC_User", "UserParameter");
            bool returnBoolConfig;
            if (_parameter.DynamicObjectType.Properties.Contains(strParameterName_1) && _parameter[strParameterName_1] != null)
            {
                if (bool.TryParse(_parameter[strParameterName_1].ToString(), out returnBoolConfig))
                {
                    // Both stored parameters are negative switches, so each flag is the inverse of
                    // the parsed value; a missing or unparsable parameter leaves the flag as the
                    // object was constructed.
                    yzjUserConfig.addUser = !returnBoolConfig;//云之家同步账户选项不允许添加用户到云之家(0表示可以，1表示不可以)
                }
            }
            if (_parameter.DynamicObjectType.Properties.Contains(strParameterName_2) && _parameter[strParameterName_2] != null)
            {
                if (bool.TryParse(_parameter[strParameterName_2].ToString(), out returnBoolConfig))
                {
                    yzjUserConfig.changeForbiddenUser = !returnBoolConfig;//云之家同步账户选项允许更改（启用禁用）用户状态(1表示可以，0表示不可以)
                }
            }
            return yzjUserConfig;
        }

        #endregion

        #region 保存接受信息日志接口
        /// <summary>
        /// 保存接受信息日志
        /// </summary>
        /// <param name="ctx">ctx</param>
        /// <param name="msgReceiver">云之家方提供的类相同</param>
        public void SaveYunzhijiaLogReceiver(Context ctx, List<YunZhiJiaMsgReceiver> msgReceiver)
        {
            // A sequence reader hands out one entry id per item from the sequence of the target
            // table.
            SequenceReader reader = new SequenceReader(ctx);
            //插入批量执行集合
            List<SqlObject> batchList = new List<SqlObject>();
            foreach (var item in msgReceiver)
            {
                SqlObject sqlObject = null;
                List<SqlParam> paramList = new List<SqlParam>();
                // Each item goes to the error table or to the receiver table depending on
                // IsErroMsg; both inserts use the same four columns.
                if (item.IsErroMsg)
                {
                    // 错误集合
                    int[] generateID = reader.GetSequence<int>("T_BAS_YUNZHIJIAERRLOGREC", 1).ToArray();
                    paramList.Add(new SqlParam("@FENTRYID", KDDbType.Int32, generateID[0]));
                    paramList.Add(new SqlParam("@FID", KDDbType.Int32, item.Fid));
                    paramList.Add(new SqlParam("@FUSERID", KDDbType.Int64, item.UserId));
                    paramList.Add(new SqlParam("@FOPENID", KDDbType.AnsiString, item.OpenId));
                    sqlObject = new SqlObject(@"insert into T_BAS_YUNZHIJIAERRLOGREC(FENTRYID, FID, FUSERID, FOPENID) values(@FENTRYID, @FID, @FUSERID, @FOPENID)", paramList);
                }
                else
                {
                    // 正确集合
                    int[] generateID = reader.GetSequence<int>("T_BAS_YUNZHIJIALOGRECEIVERS", 1).ToArray();
                    paramList.Add(new SqlParam("@FENTRYID", KDDbType.Int32, generateID[0]));
                    paramList.Add(new SqlParam("@FID", KDDbType.Int32, item.Fid));
                    paramList.Add(new SqlParam("@FUSERID", KDDbType.Int64, item.UserId));
                    paramList.Add(new SqlParam("@FOPENID", KDDbType.AnsiString, item.OpenId));
                    sqlObject = new SqlObject(@"insert into T_BAS_YUNZHIJIALOGRECEIVER(FENTRYID, FID, FUSERID, FOPENID) values(@FENTRYID, @FID, @FUSERID, @FOPENID)", paramList);
                }

                batchList.Add(sqlObject);
            }

            // All inserts run as one batch after the loop.
            DBUtils.ExecuteBatch(ctx, batchList);
        }
        #endregion

        #region IXunTongService 备份
        public List<XTReceiverInfo> GetYunZhiJiaMsgReceiversByUserIds(Context ctx, List<long> userIds)
        {
            // Null or empty input returns null rather than an empty list.
            if (userIds == null || userIds.Count == 0)
            {
                return null;
            }

            // Duplicates are removed before building the fragment so its cardinality matches the
            // parameter array.
            userIds = userIds.Distinct().ToList();
            string strPrefixWhile = StringUtils.GetSqlWithCardinality(userIds.Count, "@FUSERID", 1, false);
            string sqlQrySendee = "select FOPENID, FUSERID from T_SEC_XTuserMap WHERE EXISTS (" + strPrefixWhile + " WHERE b.FID=FUSERID)";

            // The reader is not wrapped here because GetYunZhiJiaReceivers disposes it.
            IDataReader reader = DBUtils.ExecuteReader(ctx, sqlQrySendee, new SqlParam("@FUSERID", KDDbType.udt_inttable, userIds.ToArray()));
            var lstR = this.GetYunZhiJiaReceivers(reader);
            return lstR;
        }

        public List<XTReceiverInfo> GetYunZhiJiaMsgReceiversByOpenIds(Context ctx, List<string> openIds)
        {
            if (openIds == null || openIds.Count == 0)
            {
                return null;
            }

            // Same flow as the user id version, but matched on FOPENID through a varchar table
            // parameter.
            openIds = openIds.Distinct().ToList();
            string strPrefixWhile = StringUtils.GetSqlWithCardinality(openIds.Count, "@FOPENID", 2, false);
            string sqlQrySendee = "select FOPENID, FUSERID from T_SEC_XTuserMap WHERE EXISTS (" + strPrefixWhile + " WHERE b.FID=FOPENID)";

            IDataReader reader = DBUtils.ExecuteReader(ctx, sqlQrySendee, new SqlParam("@FOPENID", KDDbType.udt_varchartable, openIds.ToArray()));
            var lstR = this.GetYunZhiJiaReceivers(reader);
            return lstR;
        }

        private List<XTReceiverInfo> GetYunZhiJiaReceivers(IDataReader reader)
        {
            var lst = new List<XTReceiverInfo>();
            XTReceiverInfo rcv;
            // The using block takes ownership of the passed reader and disposes it after reading,
            // whether or not reading fails.
            using (reader)
            {
                while (reader.Read())
                {
                    rcv = new XTReceiverInfo();
                    rcv.OpenId = DBReaderUtils.GetString(reader, "FOPENID");
                    // FUSERID is read as an int through GetValue.
                    rcv.UserId = DBReaderUtils.GetValue<int>(reader, "FUSERID");
                    lst.Add(rcv);
                }
            }
            return lst;
        }
        #endregion

        #region XunTongUserInitHelper
        /// <summary>
        /// 同步云之家用户数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userIds"></param>
        /// <param name="IsNew"></param>
        /// <returns></returns>
        public XunTongUserResult ImportUsers(Context ctx, long[] userIds, bool IsNew = false)
        {
            // The result starts as successful and each failing step sets success false and an
            // error message.
            XunTongUserResult xunTongUserResult = new XunTongUserResult();
            xunTongUserResult.success = true;
            #region 获取YZJAccess并添加验证
            try
            {
                // A full reimport clears the whole mapping table first, even when the user list
                // turns out to be empty.
                if (IsNew)
                {
                    DeleteXunTongUserMap(ctx);
                }

                if (userIds.Count() == 0)
                {
                    xunTongUserResult.success = true;
                    return xunTongUserResult;
                }

                var xunTongUserConfig = GetXunTongUserConfig(ctx); //获取相关设置
                var addUser = xunTongUserConfig.addUser;
                var changeForbiddenUser = xunTongUserConfig.changeForbiddenUser;

                //从基础资料里获取到云之家的取配置信息
                OpenAccessHelper accessHelper = null;//云之家请求控件
                // Gets a helper with credentials; if configuration is missing or no token can be
                // obtained, the method stops with that helper's error result.
                xunTongUserResult = GetYunZhiJiaHelperClass(ctx, ref accessHelper, addUser);
                if (!xunTongUserResult.success || ObjectUtils.IsNullOrEmpty(accessHelper))
                {
                    return xunTongUserResult;
                }

                #region 取得用户的详细信息

                // Loads name, phone, status and open id for each selected user.
                List<PersonInfo> personList = GetUsers(ctx, userIds);

                #region 添加国际区号
                // Foreign numbers gain a leading '+' in personList, and the copy keeps the
                // original text for writing to the map table later.
                var personListCopy = ForeinPhoeAddPlus(personList);
                #endregion

                // Fails the import only when no selected user has a phone; the failure message is
                // already set in the result.
                bool hasValidUsers = CheckUser(ctx, personList, ref xunTongUserResult);
                #endregion

                #region 同步云之家用户数据

                if (hasValidUsers)
                {
                    try
                    {
                        DefaultResult defaultResult = null;
                        PersonResult personResult = null;
                        List<PersonStatusInfo> personStatus = new List<PersonStatusInfo>();

                        // Users without a phone are dropped here so no remote call sees them.
                        personList = personList.Where(p => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p.phone)).ToList();

                        if (!changeForbiddenUser)
                        {
                            // When status changes are not allowed, disabled users are removed and
                            // the result is replaced by the check's result, which fails only if
                            // nobody is left.
                            xunTongUserResult = CheckForbiddenUser(ctx, ref personList);
                        }
                        int pageSize = 1000;
                        List<PersonInfo> allPersonList = new List<PersonInfo>();
                        PersonResult getAllPerRslt = new PersonResult();
                        // Fetches the remote person list in pages of 1000 until an empty page, for
                        // at most 1000 pages, so up to one million people are read.
                        for (int i = 0; i < 1000; i++)//小于100万时都进行获取
                        {
                            getAllPerRslt = accessHelper.GetAllPerson(i * pageSize, pageSize);

                            if (getAllPerRslt.success)
                            {
                                if (ObjectUtils.IsNullOrEmpty(getAllPerRslt.data) || getAllPerRslt.data.Count <= 0)
                                {
                                    break;
                                }
                                allPersonList.AddRange(getAllPerRslt.data);
                            }
                            else
                            {
                                var errorMsg = getAllPerRslt.error;
                                SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, errorMsg);
                                xunTongUserResult.success = false;
                                xunTongUserResult.ErrorMsg = errorMsg;
                                return xunTongUserResult;
                            }
                        }

                        // People whose phone is not yet on the remote side are the ones to be
                        // added.
                        var ss1 = personList.Where(c => allPersonList.All(e => e.phone != c.phone)).ToList();

                        // Number of extra pages for adding; for 2500 new people it is 2, giving
                        // pages of 1000, 1000 and 500, and for exactly 2000 the third page is
                        // empty and ends the loop.
                        int selectIndex = ss1.Count / pageSize;

                        // When adding is allowed, every remaining phone is looked up afterwards.
                        var personListSelect = personList.Select(p => p.phone).ToArray();

                        #region 添加用户

                        if (addUser)//允许添加用户
                        {
                            for (int i = 0; i <= selectIndex; i++)
                            {
                                var tempPersonList = ss1.Skip(i * pageSize).Take(pageSize).ToList();
                                if (tempPersonList.Count == 0)
                                {
                                    break;
                                }

                                // A failed call stops the import, while per-person errors below
                                // only mark the result failed and let the next page and the
                                // mapping steps continue.
                                defaultResult = accessHelper.AddPerson(tempPersonList);
                                if (!defaultResult.success)
                                {
                                    var errorMsg = defaultResult.error;
                                    SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, errorMsg);
                                    xunTongUserResult.success = false;
                                    xunTongUserResult.ErrorMsg = errorMsg;
                                    return xunTongUserResult;
                                }
                                var msgResult = defaultResult.data;
                                string errors = string.Empty;
                                foreach (var per in msgResult)
                                {
                                    //关于号码重复的的错误返回，不能视为错误
                                    if (!per.msgCode.EqualsIgnoreCase("209"))
                                    {
                                        errors += string.Format("{0} {1} {2}", System.Environment.NewLine, per.msg, per.msgId);
                                    }
                                }
                                //生成错误日志记录
                                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(errors))
                                {
                                    var errorMsg = string.Format("AddPerson error:{0}", errors);
                                    SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, errorMsg);
                                    xunTongUserResult.success = false;
                                    xunTongUserResult.ErrorMsg = errorMsg;
                                }
                            }
                        }
                        else
                        {
                            // When adding is not allowed, only phones already on the remote side
                            // are looked up.
                            personListSelect = personList.Where(c => allPersonList.Any(e => e.phone == c.phone)).ToList().Select(p => p.phone).ToArray();
                            if (personListSelect.Count() < personList.Count())
                            {
                                var actionUser = personList.Where(c => allPersonList.All(e => e.phone != c.phone)).ToArray();
                                var noActionUserStr = string.Join(",", actionUser.Select(a => a.name).ToArray());

                                // More than 20 names are cut to the first 20 followed by a
                                // localized "and others" marker.
                                if (actionUser.Count() > 20)
                                {
                                    noActionUserStr = string.Empty;
                                    for (int index = 0; index < 20; index++)
                                    {
                                        noActionUserStr += string.Format("{0},", actionUser[index].name);
                                    }
                                    noActionUserStr = string.Format(ResManager.LoadKDString("{0}等", "002014030032337", SubSystemType.BASE), noActionUserStr.TrimEnd(','));
                                }

                                var noAction = string.Format(ResManager.LoadKDString("用户选项设置了“不同步新用户到云之家”，您当前所选用户{0}{1}{2}没有同步到云之家", "002014000004390", SubSystemType.BASE), "{", noActionUserStr, "}");
                                SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, noAction);
                                xunTongUserResult.success = true;
                                // The skipped users are logged but the import continues as
                                // successful while at least one user exists remotely.
                                if (personListSelect.Count() == 0)
                                {
                                    xunTongUserResult.success = false;
                                    xunTongUserResult.ErrorMsg = noAction;
                                    return xunTongUserResult;
                                }
                            }
                        }
                        #endregion

                        #region 更新云之家用户的映射

                        // With nothing to look up there is no mapping to write, and the result as
                        // built so far is returned.
                        if (personListSelect.Count() == 0)
                        {
                            return xunTongUserResult;
                        }

                        // Fetches remote records, including open ids, for the selected phones.
                        personResult = accessHelper.GetPerson(0, personListSelect);
                        if (!personResult.success)
                        {
                            var errorMsg = personResult.error;
                            SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, errorMsg);
                            xunTongUserResult.success = false;
                            xunTongUserResult.ErrorMsg = errorMsg;
                            return xunTongUserResult;
                        }
                        #endregion

                        //遍历获取到的云之家用户，并插入数据表
                        List<UserMapInfo> UserMapInfoList = new List<UserMapInfo>();

                        #region 组装映射数据
                        foreach (PersonInfo person in personList)
                        {
                            UserMapInfo infoData = new UserMapInfo();
                            infoData.UserId = person.UserId;
                            // Users not returned by the lookup get no mapping entry.
                            if (personResult.data.Exists(a => a.phone == person.phone))
                            {
                                // SingleOrDefault throws if two remote records share the phone;
                                // the inner catch then turns that into a failed result.
                                var personData = personResult.data.SingleOrDefault(a => a.phone == person.phone);
                                infoData.OpenId = personData.openId;
                                infoData.PhotoUrl = personData.photoUrl;
                                infoData.UserType = "1";
                                //导入到映射表中的手机号使用导入的时候数据
                                var temp = personListCopy.FirstOrDefault(t => t.UserId.Equals(person.UserId));
                                if (temp != null)
                                {
                                    infoData.Phone = temp.phone;
                                }
                                else
                                {
                                    infoData.Phone = person.phone;
                                }
                                infoData.UserName = person.name;
                                UserMapInfoList.Add(infoData);
                            }
                        }

                        #endregion

                        //是否启用新的用户状态后再进行更改，排除所选择的当前用户状态均为冻结时，依然修改，导致显示为可用
                        if (changeForbiddenUser)
                        {
                            foreach (PersonInfo per in personList)
                            {
                                PersonStatusInfo personStatus1 = new PersonStatusInfo();
                                if (personResult.data.Exists(a => a.phone == per.phone))
                                {
                                    personStatus1.openId = personResult.data.SingleOrDefault(a => a.phone == per.phone).openId;
                                    // Local status "1" maps to "4" and "2" maps to "3"; other
                                    // values give an empty type.
                                    personStatus1.type = Exchangestatus(per.status);
                                    personStatus.Add(personStatus1);
                                }
                            }
                            accessHelper.UpdatePersonStatus(personStatus);
                        }

                        //更新云之家用户映射
                        ServiceFactory.GetUserXunTongService(ctx).DeleteXunTongUserMap(ctx, UserMapInfoList);
                        ServiceFactory.GetUserXunTongService(ctx).UpdateXunTongUserMap(ctx, UserMapInfoList);
                    }
                    catch (Exception ex)
                    {
                        Kingdee.BOS.Log.Logger.Info("xuntong sync", "error：" + ex.Message);
                        var cliMsg = ex.Message;
                        SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, cliMsg);
                        xunTongUserResult.success = false;
                        xunTongUserResult.ErrorMsg = cliMsg;
                        return xunTongUserResult;
                    }

                    //正确的日志和记录只是在完成时添加 一条即可
                    var successMsg = ResManager.LoadKDString("同步成功!", "002014030036937", SubSystemType.BASE);
                    SaveRegUserLog(ctx, _operationName, string.Empty, _successFlag, successMsg);
                    ServiceFactory.GetLogService(ctx).WriteLog(ctx, new LogObject() { Environment = OperatingEnvironment.Web, Description = ResManager.LoadKDString("同步云之家用户", "002014030030737", SubSystemType.BASE), ObjectTypeId = "SEC_User" });
                }

                #endregion

                return xunTongUserResult;
            }
            catch (Exception ex)
            {
                // Errors outside the inner sync block are logged, saved to the registration log
                // with a localized prefix and returned rather than thrown.
                Kingdee.BOS.Log.Logger.Error("xuntong sync", "error：" + ex.Message, ex);
                string errorMsg = string.Format(ResManager.LoadKDString("同步云之家失败，失败原因：{0}{1}", "002014030032457", SubSystemType.BASE), System.Environment.NewLine, ex.Message);
                SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, errorMsg);
                xunTongUserResult.success = false;
                xunTongUserResult.ErrorMsg = errorMsg;
                return xunTongUserResult;
            }

            #endregion
        }

        /// <summary>
        /// 修改状态类型
        /// </summary>
        /// <param name="state"></param>
        public string Exchangestatus(string state)
        {
            // Any value other than "1" or "2" returns an empty string.
            string typeCode = string.Empty;
            switch (state)
            {
                //状态只有1（在职）和2（离职）
                case "1":
                    typeCode = "4";//启用状态为4
                    break;

                case "2":
                    typeCode = "3";//被冻结状态为3
                    break;
            }
            return typeCode;
        }

        /// <summary>
        /// 数据接口，整合为人员的XunTong模式
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        private List<PersonInfo> GetUsers(Context ctx, long[] userIds)
        {
            List<PersonInfo> personListSelect = new List<PersonInfo>();

            // User details come from the Yunzhijia service for the given ids.
            List<UserMapInfo> userMapInfoList = ServiceFactory.GetYunZhiJiaService(ctx).GetUsers(ctx, userIds);
            PersonInfo personInfo;
            foreach (var userMapInfo in userMapInfoList)
            {
                personInfo = new PersonInfo();
                personInfo.department = string.Empty;
                personInfo.UserId = userMapInfo.UserId;
                personInfo.email = userMapInfo.email;
                personInfo.jobTitle = string.Empty;
                personInfo.name = userMapInfo.UserName;
                personInfo.phone = userMapInfo.Phone;
                personInfo.openId = userMapInfo.OpenId;
                // Every person is marked with registration source "K/3"; department and job title
                // are left empty.
                personInfo.regSource = "K/3";
                personInfo.status = userMapInfo.status;
                personListSelect.Add(personInfo);
            }

            return personListSelect;
        }

        /// <summary>
        /// 外国手机号处理，添加+
        /// </summary>
        /// <returns></returns>
        private List<PersonInfo> ForeinPhoeAddPlus(List<PersonInfo> personListSelect)
        {
            List<PersonInfo> personListCopy = new List<PersonInfo>();

            // Only phones containing '-' and not starting with '+' are changed; for example
            // "44-7000" becomes "+44-7000" in the input list, while the copy keeps "44-7000".
            foreach (var pers in personListSelect)
            {
                if (!string.IsNullOrEmpty(pers.phone) && pers.phone.Contains("-") && !pers.phone.StartsWith("+"))
                {
                    personListCopy.Add(new PersonInfo() { UserId = pers.UserId, phone = pers.phone });
                    pers.phone = "+" + pers.phone;
                }
            }

            // The returned list holds only the changed people, with their original numbers, so
            // ImportUsers can store the number the user entered.
            return personListCopy;
        }

        /// <summary>
        /// 获取云之家帮助类
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="accessHelper"></param>
        /// <param name="isAddUserToYZJ"></param>
        /// <returns></returns>
        private XunTongUserResult GetYunZhiJiaHelperClass(Context ctx, ref OpenAccessHelper accessHelper, bool isAddUserToYZJ)
        {
            XunTongUserResult result = new XunTongUserResult();
            ReportResult<Token> reportToken = null;
            result.success = true;

            IYunZhiJiaService _yzjService = ServiceFactory.GetYunZhiJiaService(ctx);
            YunZhiJiaInfo yunZhiJiaInfo = _yzjService.GetYunZhiJiaInfo(ctx);
            // Without an enterprise id, initialization is attempted once; if it fails, its message
            // is logged and returned.
            if (yunZhiJiaInfo == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(yunZhiJiaInfo.EID))
            {
                ResultInfo<YunZhiJiaInfo> reultInfo = _yzjService.Initialize(ctx);
                //初始化不成功取消登录
                if (!reultInfo.Successful)
                {
                    //错误日志
                    var ex = reultInfo.Message;
                    SaveRegUserLog(ctx, _initYunzhijiaInfo, string.Empty, _errorFlag, ex);
                    result.success = false;
                    result.ErrorMsg = ex;
                    return result;
                }
            }

            //先判断是否存在读写和只读，存在读写时，优先读写，如果读写存取不了，则用只读，同时还需要兼容之前版本公钥私钥的方式
            yunZhiJiaInfo = _yzjService.GetYunZhiJiaInfo(ctx);
            if (yunZhiJiaInfo != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(yunZhiJiaInfo.EID))
            {
                // A read-write key is tried first; if its token request fails, the code falls
                // through to the read-only key.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(yunZhiJiaInfo.KeyInfo.ReadAndWrite))
                {
                    reportToken = ServiceFactory.GetYunZhiJiaAccessService(ctx).GetGroupAccessToken(ctx, SecretType.ReadAndWrite);
                    if (reportToken.success)
                    {
                        accessHelper = new OpenYunZhiJiaHelper(yunZhiJiaInfo.EID, reportToken.data.accessToken, KDConfiguration.Current.YunZhiJiaPathUrl);
                        return result;
                    }
                }
                //如果只读信息存在，但是不允许该账户修改STATUS，则跳过该账户，否则还是使用该账户
                if (!isAddUserToYZJ && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(yunZhiJiaInfo.KeyInfo.ReadOnly))
                {
                    reportToken = ServiceFactory.GetYunZhiJiaAccessService(ctx).GetGroupAccessToken(ctx, SecretType.ReadOnly);
                    if (reportToken.success)
                    {
                        accessHelper = new OpenYunZhiJiaHelper(yunZhiJiaInfo.EID, reportToken.data.accessToken, KDConfiguration.Current.YunZhiJiaPathUrl);
                        return result;
                    }
                }

                // The older key file configuration is the last option and needs no token request.
                if (yunZhiJiaInfo.IsConfig)
                {
                    accessHelper = new OpenAccessHelper(yunZhiJiaInfo.EID, yunZhiJiaInfo.KeyFilePath, KDConfiguration.Current.YunZhiJiaPathUrl);
                    return result;
                }
            }

            //错误日志
            var exMsg = ResManager.LoadKDString("没有配置云之家参数，请进行配置后再进行用户同步!", "002014030032409", SubSystemType.BASE);
            SaveRegUserLog(ctx, _initYunzhijiaInfo, string.Empty, _errorFlag, exMsg);
            result.success = false;
            result.ErrorMsg = exMsg;
            return result;
        }

        /// <summary>
        /// 检查被禁用的用户
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="personListSelect"></param>
        /// <returns></returns>
        private XunTongUserResult CheckForbiddenUser(Context ctx, ref List<PersonInfo> personListSelect)
        {
            XunTongUserResult result = new XunTongUserResult();
            result.success = true;
            // Only status "1" counts as enabled; any other status is treated as disabled.
            List<PersonInfo> personListS = personListSelect.Where(p => p.status == "1").ToList();
            if (personListS.Count < personListSelect.Count)
            {
                PersonInfo[] forbiddenUser = personListSelect.Where(p => p.status != "1").ToArray();
                string forbiddenUserStr = string.Join(",", forbiddenUser.Select(a => a.name).ToArray());
                // As in the add check, more than 20 names are cut to the first 20 plus a localized
                // "and others" marker.
                if (forbiddenUser.Count() > 20)
                {
                    forbiddenUserStr = string.Empty;
                    for (int i = 0; i < 20; i++)
                    {
                        forbiddenUserStr += string.Format("{0},", forbiddenUser[i].name);
                    }
                    forbiddenUserStr = string.Format(ResManager.LoadKDString("{0}等", "002014030032337", SubSystemType.BASE), forbiddenUserStr.TrimEnd(','));
                }
                var forbidden = string.Format(ResManager.LoadKDString("用户选项设置了“不同步禁用用户到云之家”，您当前所选用户{0}{1}{2}为禁用用户", "002014030032454", SubSystemType.BASE), "{", forbiddenUserStr, "}");
                SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, forbidden);
                // Disabled users are logged as a failure entry, but the result fails only when
                // none are left.
                if (personListS.Count == 0)
                {
                    result.success = false;
                    result.ErrorMsg = forbidden;
                }
            }
            // The caller's list is replaced with the enabled users, even when it becomes empty.
            personListSelect = personListS;
            return result;
        }

        #region 保存注册User日志
        /// <summary>
        /// 注册User操作日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="operateName">操作名称</param>
        /// <param name="regUserName">注册User名称</param>
        /// <param name="operateResult">操作结果-成功或有出错信息</param>
        /// <param name="description"></param>
        private void SaveRegUserLog(Context ctx, string operateName, string regUserName, string operateResult, string description)
        {
            // The log id is passed by reference to the user service and the updated value is not
            // used here.
            int regUserLogId = 1;
            ServiceFactory.GetUserService(ctx).SaveRegUserLog(ctx, operateName, regUserName, operateResult, description, ref regUserLogId);
        }

        #endregion

        /// <summary>
        /// 判断选中的Users可否导入云之家
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="personList"></param>
        /// <param name="xuntongResult"></param>
        /// <returns></returns>
        private bool CheckUser(Context ctx, List<PersonInfo> personList, ref XunTongUserResult xuntongResult)
        {
            //记录满足要求的用户数，如果没有一个满足条件则返回false
            int satisfyCount = 0;

            #region 信息非空验证

            // An empty list fails at once with a message that covers external users and users
            // without a phone.
            if (personList.Count == 0)
            {
                //错误日志
                string errorMsg = ResManager.LoadKDString("无法同步外部用户和手机号为空的用户！", "002014000007305", SubSystemType.BASE);
                xuntongResult.success = false;
                xuntongResult.ErrorMsg = errorMsg;
                SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, errorMsg);
                return false;
            }

            //记录从页面传来的总用户数量
            satisfyCount = personList.Count;

            string name;
            foreach (PersonInfo pers in personList)
            {
                name = pers.name;
                //判断手机号不为空
                string message = string.Empty;

                // Phone is the only field checked; each user missing it gets its own log entry
                // under that user's name.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(pers.phone))
                {
                    message = ResManager.LoadKDString("移动电话", "002014030026800", SubSystemType.BASE);
                }

                //记录错误的日志
                if (message != string.Empty)
                {
                    #region 记录错误日志

                    satisfyCount--;
                    message += ResManager.LoadKDString("不能为空", "002014030026802", SubSystemType.BASE);
                    SaveRegUserLog(ctx, _operationName, name, _errorFlag, message);

                    #endregion
                }
            }

            //如果选择的这部分用户中至少还有一个满足条件的用户，则进行记录
            if (satisfyCount > 0)
            {
                return true;
            }
            else
            {
                //错误日志
                string errorMsg = ResManager.LoadKDString("没有满足条件的用户!", "002014030032276", SubSystemType.BASE);
                xuntongResult.success = false;
                xuntongResult.ErrorMsg = errorMsg;
                SaveRegUserLog(ctx, _operationName, string.Empty, _errorFlag, errorMsg);
                return false;
            }

            #endregion
        }

        #endregion UserXunTongInitHelper
    }
}
