/*
 * Reads links between staff, posts, persons, users, roles and license groups from the database,
 * reads the post-role integration settings, and writes operation log records. Each query method
 * builds a parameterized SQL string, runs it with DBUtils.ExecuteReader inside a using block, and
 * maps the rows into lists. Most methods catch exceptions and return them as a ResultInfo with
 * Successful false, a localized message and an Error log entry; GetStaffSuperior and GetExtUesrId
 * let exceptions propagate. Methods that take an ID list pass the distinct IDs as a table
 * parameter, matched through an EXISTS subquery. The class has no fields, so calls share no state
 * and may run in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.StaffPost;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 岗位拓展岗位服务
    /// </summary>
    public class StaffPostAboutService : IStaffPostAboutService
    {
        #region 岗位
        /// <summary>
        /// 获取岗位的员工的上级
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="postNumber">岗位编码</param>
        /// <param name="userOrgId">当前用户所属职能部门ID</param>
        /// <returns></returns>
        public List<StaffSuperior> GetStaffSuperior(Context ctx, string postNumber,  int userOrgId)
        {
            // Filled one row at a time. It stays empty when no post matches the number in that
            // organization, or when no staff row with FFORBIDSTATUS 'A' sits on a superior post.
            List<StaffSuperior> staffSuperior = new List<StaffSuperior>();
            // Read from the inside out. The innermost query finds the post IDs with this number in
            // this use organization. The middle query maps them to their FSUPERIORPOST entries in
            // T_ORG_POSTREPORTLINE. T0 keeps the staff with FFORBIDSTATUS 'A' on those superior
            // posts, and the left join adds the superior post's own number. Example: post P01 in
            // organization 100 reports to post 7, and post 7 has two enabled staff, so two rows
            // come back, each carrying post 7's number.
            string sql = @"SELECT T0.*,T1.FNUMBER AS FPOSTNUMBER FROM(SELECT FNUMBER,FPOSTID FROM T_BD_STAFF WHERE FFORBIDSTATUS='A' AND FPOSTID IN 
(SELECT FSUPERIORPOST FROM T_ORG_POSTREPORTLINE WHERE FPOSTID IN 
(SELECT FPOSTID FROM T_ORG_POST WHERE FNUMBER=@FNUMBER AND FUSEORGID=@FUSEORGID))) T0
LEFT JOIN T_ORG_POST T1 ON T0.FPOSTID=T1.FPOSTID";

            // The post number and organization ID are bound as parameters, not concatenated into
            // the SQL text.
            List<SqlParam> paramters = new List<SqlParam>()
            {
                new SqlParam("@FNUMBER", KDDbType.String, postNumber),
                new SqlParam("@FUSEORGID", KDDbType.Int32, userOrgId)
            };

            // The using block disposes the reader even if mapping a row throws; any such exception
            // then leaves the method.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramters))
            {
                while (reader.Read())
                {
                    StaffSuperior ss = new StaffSuperior();
                    // FNUMBER here is the staff number from T0. The post's number comes back under
                    // the alias FPOSTNUMBER because both tables have an FNUMBER column.
                    ss.FStaffNumber = ObjectUtils.GetString(reader["FNUMBER"]);
                    ss.FPostNumber = ObjectUtils.GetString(reader["FPOSTNUMBER"]);
                    staffSuperior.Add(ss);
                }
            }
            // Rows keep the order the database returned them in. Duplicates are kept, because the
            // SQL has no DISTINCT.
            return staffSuperior;
        }
        #endregion

        #region 用户

        /// <summary>
        /// 获取对组织数据有效的用户
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns></returns>
        public List<long> GetExtUesrId(Context ctx)
        {
            // Collects every FUSERID in T_BOS_USERPERMISSFILTER, with no filtering and no removal
            // of duplicates.
            List<long> lst = new List<long>();

            // The query has no WHERE clause and no DISTINCT, so one user with several rows appears
            // several times.
            string sql = @"SELECT  FUSERID  FROM T_BOS_USERPERMISSFILTER ";

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    // Despite its name, the reportPostId variable holds the FUSERID column value.
                    long reportPostId = DBReaderUtils.GetValue<long>(reader, "FUSERID");
                    lst.Add(reportPostId);
                }
            }

            // No try/catch surrounds the query, so database errors reach the caller instead of an
            // empty list.
            return lst;
        }
        #endregion

        #region 公共

        #region bos服务

        /// <summary>
        /// 获得参数管理岗位角色集成中的配置项
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public PostRoleConfig GetPostRoleIntegrationConfig(Context ctx)
        {
            // Both flags start false. This object is returned unchanged when the parameter object
            // is missing or any step throws, so callers then see both automatic settings turned
            // off.
            PostRoleConfig postRoleConfig = new PostRoleConfig()
            {
                IsAutoSetGroup=false,
                IsAutoSetRole=false
            };
            try
            {
                // Loads the BOS_POSTROLEINTEGRATION system parameter through the system parameter
                // service; a null result means no parameter object exists.
                DynamicObject obj = ServiceFactory.GetSystemParameterService(ctx).Load(ctx, 0, 0, "BOS_POSTROLEINTEGRATION", 0, false);
                if (obj==null)
                {
                    return postRoleConfig;
                }

                // The Contains check skips keys the dynamic object does not define, so indexing
                // cannot fail on a missing property. Each flag is read on its own, so one can be
                // set while the other keeps its default.
                if (DynamicObjectUtils.Contains(obj, "FISAUTOSETROLE"))
                {
                    bool isAutoSetRole = false;
                    // The value is turned into a string and parsed. bool.TryParse accepts "True"
                    // or "false" in any letter case; a form such as "1" or an empty string fails
                    // and leaves false.
                    bool.TryParse(ObjectUtils.GetString(obj["FISAUTOSETROLE"]),out isAutoSetRole);
                    postRoleConfig.IsAutoSetRole = isAutoSetRole;
                }

                if (DynamicObjectUtils.Contains(obj, "FISAUTOSETGROUP"))
                {
                    bool isAutoSetGroup = false;
                    bool.TryParse(ObjectUtils.GetString(obj["FISAUTOSETGROUP"]), out isAutoSetGroup);
                    postRoleConfig.IsAutoSetGroup = isAutoSetGroup;
                }

            }
            catch (Exception ex)
            {
                // Only the message is logged, at Info level. The defaults are then returned, so a
                // broken configuration looks the same as automatic settings turned off.
                Logger.Info("BOS GetPostRoleIntegrationConfig Error:", ex.Message);

                return postRoleConfig;
            }
            return postRoleConfig;
        }

        /// <summary>
        /// 保存异常日志信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="regUserName">用户名称</param>
        /// <param name="operateName">操作名称</param>
        /// <param name="operateResult">操作结果</param>
        /// <param name="description">错误信息</param>
        public void SaveUpdateLog(Context ctx, string operateName, string regUserName, string operateResult, string description)
        {
            // The whole body is guarded. A metadata, creation or save failure, or a null string
            // argument (which throws on .Length), is logged and swallowed, so writing the log
            // never interrupts the caller, and no record is stored in those cases.
            try
            {
                // The BAS_POSTROLEPLOG form metadata supplies the dynamic object type from which
                // an empty log record is created.
                FormMetadata formMetadata = (FormMetadata)ServiceFactory.GetMetaDataService(ctx).Load(ctx, "BAS_POSTROLEPLOG", true);
                DynamicObject log = formMetadata.BusinessInfo.GetDynamicObjectType().CreateInstance() as DynamicObject;
                // The acting user comes from the context, not from regUserName.
                log["FUserId_Id"] = ctx.UserId;
                // DateTime.Now stamps the record with the application server's local time.
                log["FDatetime"] = DateTime.Now;
                // In the signature operateName comes before regUserName, so positional callers
                // must follow that order. Values longer than 500 characters are cut to their first
                // 500; for example, a 620-character name keeps only characters 0–499.
                log["FOperateName"] = operateName.Length > 500 ? operateName.Substring(0, 500) : operateName;
                log["FRegUserName"] = regUserName.Length > 500 ? regUserName.Substring(0, 500) : regUserName;
                log["FOperateResult"] = operateResult.Length > 500 ? operateResult.Substring(0, 500) : operateResult;
                // The description gets a larger limit, 1000 characters, and is truncated the same
                // way.
                log["FDescription"] = description.Length > 1000 ? description.Substring(0, 1000) : description;
                // The single record is saved through the standard save service as a one-element
                // array.
                ServiceFactory.GetSaveService(ctx).Save(ctx, new[] { log });
            }
            catch (Exception ex)
            {
                // Logged at Error level with the full exception. Nothing is rethrown or returned
                // to the caller.
                Logger.Error("SaveUpdateLog", ex.Message, ex);
            }
        }
        /// <summary>
        /// 通过岗位获得对应的员工Id
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="postId">岗位Id</param>
        /// <returns></returns>
        public ResultInfo<List<int>> GetPersonByPostId(Context ctx, long postId)
        {
            // Starts as a success with a null Result. Result is assigned only after every row has
            // been read, so on failure it stays null.
            ResultInfo<List<int>> resultInfo = new ResultInfo<List<int>>(string.Empty, null, true);
            try
            {
                List<int> personlist = new List<int>();
                // No filter on forbid status or organization, so every staff row on the post
                // counts. A person with several staff rows on that post is listed more than once.
                string sql = @"SELECT FPERSONID from t_bd_staff where FPOSTID=@FPOSTID ";
                // The post ID is bound as a parameter.
                List<SqlParam> sqlparams = new List<SqlParam>()
                {
                    new SqlParam("@FPOSTID",KDDbType.String,postId)
                };

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlparams))
                {
                    while (reader.Read())
                    {
                        // Long2Int turns each FPERSONID value into an int for the List<int>
                        // result.
                        personlist.Add(DictionaryUtils.Long2Int(reader["FPERSONID"]));
                    }
                }
                resultInfo.Result = personlist;
            }
            catch (Exception ex)
            {
                // On failure Successful is false, Message holds the localized text with the
                // exception message, and Result stays null.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取岗位对应员工失败，失败原因：{0}", "00215132030035970", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetStaffByPostId", ex.Message, ex);
            }

            return resultInfo;
        }

        /// <summary>
        /// 通过员工找到对应的用户Id(员工：用户一对多)
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="personids">员工Id</param>
        /// <returns></returns>
        public ResultInfo<List<long>> GetUserIdByPersonId(Context ctx, List<int> personids)
        {
            // Starts as a success with a null Result, which is replaced only when the query
            // completes.
            ResultInfo<List<long>> resultInfo = new ResultInfo<List<long>>(string.Empty, null, true);
            try
            {
                // Builds a subquery over the table parameter @FPERSONID and passes the distinct
                // count as a cardinality hint. The appended clause shows that its rows are exposed
                // as alias b with column FID.
                string sql = StringUtils.GetSqlWithCardinality(personids.Distinct().Count(), "@FPERSONID", 1);


                List<long> userIds = new List<long>();
                // EXISTS keeps each user whose FLINKOBJECT equals one of the given person IDs.
                // Example: input [5, 5, 9] becomes distinct [5, 9], and every user linked to
                // person 5 or person 9 is returned. Because one person can link to several users,
                // the result can be longer than the input.
                string strSQL = @"SELECT FUSERID FROM T_SEC_USER WHERE EXISTS (" + sql + " WHERE b.FID=FLINKOBJECT)";
                List<SqlParam> paramters = new List<SqlParam>()
                {
                    new SqlParam("@FPERSONID", KDDbType.udt_inttable, personids.Distinct().ToArray())
                };

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // Each FUSERID value is passed through Long2Int and then widened back to
                        // long when it is added to the list.
                        userIds.Add(DictionaryUtils.Long2Int(reader["FUSERID"]));
                    }
                }
                resultInfo.Result = userIds;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag, leaves Result null and records the
                // localized message.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取员工对应的用户失败，失败原因：{0}", "00215132030035971", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetUserIdByStaffId", ex.Message, ex);
            }
            return resultInfo;
        }


        #endregion

        #region 岗位角色映射
        /// <summary>
        /// 通过岗位映射的角色和岗位获取员工对应的用户对应组织下的角色（集合--岗位与角色映射）
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="postId">岗位id</param>
        /// <returns></returns>
        public ResultInfo<List<UserRoleLink>> GetUserRoleByPostId(Context ctx, int roleId, int postId)
        {
            // Starts as a success with a null Result, which is filled only after the reader is
            // exhausted.
            ResultInfo<List<UserRoleLink>> resultInfo = new ResultInfo<List<UserRoleLink>>(string.Empty, null, true);
            try
            {
                List<UserRoleLink> list = new List<UserRoleLink>();

                // The joins run from staff on @FPOSTID, to users linked to the staff's person, to
                // those users' organization rows in the staff's own use organization, and then to
                // role assignments limited to @FROLEID. The result is therefore the users on the
                // post who already hold this role in the staff's organization. DISTINCT removes
                // repeated user/role pairs.
                string strSQL = @"select distinct  usr.FUserId,usrrole.FROLEID from t_bd_staff staff  
                                inner join t_sec_user usr on usr.FLINKOBJECT=staff.FPERSONID 
                                 and staff.FPOSTID=@FPOSTID
                                inner join T_SEC_USERORG usrorg on usrorg.FORGID=staff.FUSEORGID and usrorg.FUSERID=usr.FUSERID
                                inner join T_SEC_USERROLEMAP usrrole on usrrole.FENTITYID =usrorg.FENTITYID and usrrole.FROLEID=@FROLEID ";
                List<SqlParam> paramters = new List<SqlParam>();
                // Parameters are matched by name, so the order they are added in does not matter.
                paramters.Add(new SqlParam("@FROLEID", KDDbType.Int32, roleId));
                paramters.Add(new SqlParam("@FPOSTID", KDDbType.Int32, postId)); 
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // userid
                        long userId = reader.GetInt32(0);
                        // Column ordinals follow the SELECT list: 0 is FUserId and 1 is FROLEID.
                        // Both are read as Int32 and widened to long.
                        long roleid = reader.GetInt32(1);
                        var role = new RoleInfo()
                        {
                            RoleId = roleid
                        };

                        // Groups rows by user with a linear search. The first row for a user
                        // creates the entry, and later rows add a role only if its RoleId is not
                        // already listed. Example: rows (10,3), (11,3) give two entries, each with
                        // role 3. Because the role is fixed, each user ends up with one role here.
                        UserRoleLink userRoleLink = list.FirstOrDefault(a => a.Userid == userId);
                        // A found entry whose Userid is 0 counts as not found, so every row with
                        // user ID 0 adds a new entry.
                        if (userRoleLink == null || userRoleLink.Userid == 0)
                        {
                            userRoleLink = new UserRoleLink();
                            userRoleLink.Userid = userId;
                            userRoleLink.RoleList = new List<RoleInfo>();
                            userRoleLink.RoleList.Add(role);
                            list.Add(userRoleLink);
                        }
                        else if (userRoleLink.RoleList.FirstOrDefault(a => a.RoleId == roleid) == null)
                        {
                            userRoleLink.RoleList.Add(role);
                        }
                    }
                }
                // Result is set only when every row has been read. Until then it stays null.
                resultInfo.Result = list;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag, leaves Result null and logs the
                // exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取岗位对应员工对应的用户对应组织下角色失败，失败原因：{0}", "00215132030035972", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetUserRoleByPostId", ex.Message, ex);
            }

            return resultInfo;
        }



        /// <summary>
        /// 通过岗位映射的角色和岗位获取员工对应的用户对应组织下的角色（非集合--岗位与角色映射）
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="postId">岗位id</param>
        /// <returns></returns>
        public ResultInfo<List<UserRoleLink>> GetUserRoleByPostId(Context ctx,  int postId)
        {
            // Starts as a success with a null Result, which is filled only after the reader is
            // exhausted.
            ResultInfo<List<UserRoleLink>> resultInfo = new ResultInfo<List<UserRoleLink>>(string.Empty, null, true);
            try
            {
                List<UserRoleLink> list = new List<UserRoleLink>();

                // The same joins as the role-filtered overload, but without the @FROLEID
                // condition. It returns every role each user on the post holds in the staff's use
                // organization.
                string strSQL = @"select distinct  usr.FUserId,usrrole.FROLEID from t_bd_staff staff  
                                inner join t_sec_user usr on usr.FLINKOBJECT=staff.FPERSONID 
                                 and staff.FPOSTID=@FPOSTID
                                inner join T_SEC_USERORG usrorg on usrorg.FORGID=staff.FUSEORGID and usrorg.FUSERID=usr.FUSERID
                                inner join T_SEC_USERROLEMAP usrrole on usrrole.FENTITYID =usrorg.FENTITYID ";
                List<SqlParam> paramters = new List<SqlParam>();
                // The post ID is the only parameter.
                paramters.Add(new SqlParam("@FPOSTID", KDDbType.Int32, postId));
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // userid
                        long userId = reader.GetInt32(0);
                        // Ordinal 0 is the user and ordinal 1 is the role, matching the SELECT
                        // list.
                        long roleid = reader.GetInt32(1);
                        var role = new RoleInfo()
                        {
                            RoleId = roleid
                        };

                        // Groups by user as in the role-filtered overload. Example: rows (10,3),
                        // (10,4), (11,3) give user 10 with roles [3, 4] and user 11 with role [3].
                        UserRoleLink userRoleLink = list.FirstOrDefault(a => a.Userid == userId);
                        // A found entry with Userid 0 counts as not found, so rows with user ID 0
                        // each add a new entry.
                        if (userRoleLink == null || userRoleLink.Userid == 0)
                        {
                            userRoleLink = new UserRoleLink();
                            userRoleLink.Userid = userId;
                            userRoleLink.RoleList = new List<RoleInfo>();
                            userRoleLink.RoleList.Add(role);
                            list.Add(userRoleLink);
                        }
                        else if (userRoleLink.RoleList.FirstOrDefault(a => a.RoleId == roleid) == null)
                        {
                            userRoleLink.RoleList.Add(role);
                        }
                    }
                }
                // Result stays null unless every row was read successfully.
                resultInfo.Result = list;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag, leaves Result null and logs the
                // exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取岗位对应员工对应的用户对应组织下角色失败，失败原因：{0}", "00215132030035972", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetUserRoleByPostId", ex.Message, ex);
            }

            return resultInfo;
        }
        /// <summary>
        /// 通过岗位获取员工对应的用户对应其它组织下的角色
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="postId">岗位id</param>
        /// <returns></returns>
        public ResultInfo<List<UserRoleLink>> GetAllUserRoleByPostId(Context ctx,  int postId)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<UserRoleLink>> resultInfo = new ResultInfo<List<UserRoleLink>>(string.Empty, null, true);

            try
            {
                List<UserRoleLink> list = new List<UserRoleLink>();

                // The person is reached through T_HR_EMPINFO via staff.FEMPINFOID rather than
                // through staff.FPERSONID. The condition usrorg.FORGID != staff.FUSEORGID sits in
                // the last join, so only role assignments in organizations other than the staff's
                // use organization are returned. FROLEID comes first in the SELECT list.
                string strSQL = @"select distinct usrrole.FROLEID,usr.FUserId  from t_bd_staff staff  inner join T_HR_EMPINFO emp on staff.FEMPINFOID=emp.FID 
                               and staff.FPOSTID=@FPOSTID
                               inner join t_sec_user usr on usr.FLINKOBJECT=emp.FPERSONID
                               inner join T_SEC_USERORG usrorg on usrorg.FUSERID=usr.FUSERID
                               inner join T_SEC_USERROLEMAP usrrole on usrrole.FENTITYID =usrorg.FENTITYID and usrorg.FORGID!=staff.FUSEORGID";
                List<SqlParam> paramters = new List<SqlParam>();
                // The post ID is the only parameter.
                paramters.Add(new SqlParam("@FPOSTID", KDDbType.Int32, postId));
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // userid
                        long userId = reader.GetInt32(1);
                        // The ordinals are reversed compared with the GetUserRoleByPostId
                        // overloads, because of the SELECT order here: 1 is the user and 0 is the
                        // role.
                        long roleid = reader.GetInt32(0);
                        var role = new RoleInfo()
                        {
                            RoleId = roleid
                        };
                        // Groups by user, adding each RoleId once. Example: rows (role 3, user
                        // 10), (role 4, user 10) give user 10 with roles [3, 4].
                        UserRoleLink userRoleLink = list.FirstOrDefault(a => a.Userid == userId);
                        if (userRoleLink == null || userRoleLink.Userid == 0)
                        {
                            userRoleLink = new UserRoleLink();
                            userRoleLink.Userid = userId;
                            userRoleLink.RoleList = new List<RoleInfo>();
                            userRoleLink.RoleList.Add(role);
                            list.Add(userRoleLink);
                        }
                        else if (userRoleLink.RoleList.FirstOrDefault(a => a.RoleId == roleid) == null)
                        {
                            // A role is appended only when its RoleId is not yet in that user's
                            // list.
                            userRoleLink.RoleList.Add(role);
                        }
                    }
                }
                // Result stays null if reading fails partway.
                resultInfo.Result = list;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取岗位对应员工对应的用户所有组织下角色失败，失败原因：{0}", "00215132030035973", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetAllUserRoleByPostId", ex.Message, ex);
            }

            return resultInfo;
        }
        #region 岗位角色映射
        /// <summary>
        /// 通过角色获取对应的许可分组
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="roles">角色Id</param>
        /// <returns></returns>
        public ResultInfo<List<RoleAppGroupLink>> GetGroupAppByRoleId(Context ctx, List<long> roles)
        {
            // Built with the default constructor, so every exit path below sets Successful and
            // Result explicitly.
            ResultInfo<List<RoleAppGroupLink>> resultInfo = new ResultInfo<List<RoleAppGroupLink>>();
            // roles must not be null, because Count is read before the try block. An empty list
            // returns success with an empty list and does not touch the database.
            if (roles.Count == 0)
            {
                resultInfo.Successful = true;
                resultInfo.Result = new List<RoleAppGroupLink>();
                return resultInfo;
            }
            // Declared outside the try block, so the assignment after the catch also runs on
            // failure. In that case Result holds whatever rows were grouped before the error.
            List<RoleAppGroupLink> list = new List<RoleAppGroupLink>();
            try
            {
                // Builds the table-parameter subquery with the distinct role count as its
                // cardinality hint.
                string sql = StringUtils.GetSqlWithCardinality(roles.Distinct().Count(), "@ROLEID", 1);
                // Only permission map rows whose FFORBIDSTATUS is 'A' are read, and only for the
                // given roles.
                string strSQL = @"SELECT FROLEID,FAppGroup FROM T_BOS_ROLEPERMISSIONMAP WHERE FFORBIDSTATUS='A' AND EXISTS (" + sql + " WHERE b.FID=FROLEID)";
                List<SqlParam> paramters = new List<SqlParam>()
                {
                    new SqlParam("@ROLEID", KDDbType.udt_inttable, roles.Distinct().ToArray())
                };
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        long roleid = reader.GetInt32(0);
                        // FAppGroup holds comma-separated group codes. Split keeps empty entries,
                        // so "G1,,G2" gives "G1", "", "G2". A database null throws on GetString,
                        // which leads to the catch.
                        string[] appGroup = reader.GetString(1).Split(',');

                        // Groups by role, because one role can have several permission map rows.
                        RoleAppGroupLink roleAppGroupLink = list.FirstOrDefault(a => a.RoleId == roleid);
                        // A found entry with RoleId 0 counts as missing, so a role ID of 0 adds a
                        // new entry for each row.
                        if (roleAppGroupLink == null || roleAppGroupLink.RoleId == 0)
                        {
                            // The first row's groups are deduplicated when the entry is created.
                            roleAppGroupLink = new RoleAppGroupLink()
                            {
                                RoleId = roleid,
                                AppGroups = appGroup.Distinct().ToList()
                            };
                            list.Add(roleAppGroupLink);
                        }
                        else {
                            // Later rows append their groups and the list is deduplicated again.
                            // Example: rows (7, "G1,G2") and (7, "G2,G3") give role 7 the groups
                            // G1, G2 and G3.
                            roleAppGroupLink.AppGroups.AddRange(appGroup);
                            roleAppGroupLink.AppGroups = roleAppGroupLink.AppGroups.Distinct().ToList();
                        }
                       
                    }
                }
                // Successful is set to true only after all rows have been read.
                resultInfo.Successful = true;

            }
            catch (Exception ex)
            {
                // On failure, Successful is false and the partial list is still returned through
                // the assignment after the catch.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取角色对应许可分组失败，失败原因：{0}", "00215132030035974", SubSystemType.BOS), ex.Message);

                Logger.Error("BOS GetGroupAppByRoleId", ex.Message, ex);
            }
            // This assignment runs on both the success path and the failure path.
            resultInfo.Result = list;
            return resultInfo;
        }

        /// <summary>
        /// 通过用户获取对应的许可分组
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="userId">用户Id</param>
        /// <returns></returns>
        public ResultInfo<List<string>> GetGroupAppByUserId(Context ctx, long userId)
        {
            // Starts as a success with a null Result. Result stays null when no user row matches.
            ResultInfo<List<string>> resultInfo = new ResultInfo<List<string>>(string.Empty, null, true);
            try
            {
                // Reads the comma-separated FAPPGROUP value of the single user with this ID.
                string strSQL = "select FAPPGROUP from T_SEC_USER where FUSERID=@FUSERID ";
                List<SqlParam> paramters = new List<SqlParam>()
                {
                    new SqlParam("@FUSERID", KDDbType.Int64, userId)
                };

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        string appGroup = reader.GetString(0);
                        // Each row replaces Result, so with several rows the last one would win.
                        // Split keeps empty entries, so an empty FAPPGROUP gives a one-element
                        // list holding "". A database null throws and leads to the catch.
                        resultInfo.Result = appGroup.Split(',').ToList();
                    }
                }


            }
            catch (Exception ex)
            {
                // The failure path clears the success flag, records the localized message and logs
                // the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取岗位对应员工失败，失败原因：{0}", "00215132030035970", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetStaffByPostId", ex.Message, ex);
            }

            return resultInfo;
        }

        /// <summary>
        /// 通过用户获取用户对应组织下的角色
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="userid">用户id</param>
        /// <returns></returns>
        public ResultInfo<List<UserRoleLink>> GetUserInfobyUserid(Context ctx, long userid)
        {
            // Starts as a success with a null Result, which is filled only after all rows are
            // read.
            ResultInfo<List<UserRoleLink>> resultInfo = new ResultInfo<List<UserRoleLink>>(string.Empty, null, true);
            try
            {
                List<UserRoleLink> list = new List<UserRoleLink>();

                // Joins the user to its organization rows, its role assignments, and the role and
                // organization names in the context user's locale. The inner joins drop any
                // organization/role pair that has no name row in that locale. The WHERE clause
                // limits the rows to one user.
                string strSQL = @"SELECT DISTINCT USR.FUSERID,USR.FNAME,ORGL.FORGID,ORGL.FNAME,ROLEL.FROLEID,ROLEL.FNAME FROM T_SEC_USER  USR 
                                INNER JOIN T_SEC_USERORG USRORG ON USRORG.FUSERID=USR.FUSERID
                                INNER JOIN T_SEC_USERROLEMAP USRROLE ON USRROLE.FENTITYID =USRORG.FENTITYID
								INNER JOIN T_SEC_ROLE_L ROLEL ON ROLEL.FROLEID=USRROLE.FROLEID AND ROLEL.FLOCALEID=@FLOCALEID
								INNER JOIN T_ORG_ORGANIZATIONS_L  ORGL ON ORGL.FORGID=USRORG.FORGID AND ORGL.FLOCALEID=@FLOCALEID
                                 WHERE USR.FUSERID=@FUSERID";
                List<SqlParam> paramters = new List<SqlParam>();
                paramters.Add(new SqlParam("@FUSERID", KDDbType.Int64, userid));
                // @FLOCALEID appears twice in the SQL but is bound once, using the LCID of the
                // current user's locale.
                paramters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID));

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // userid
                        long userId = reader.GetInt32(0);
                        // Ordinals follow the SELECT list: 1 user name, 2 organization ID, 3
                        // organization name, 4 role ID, 5 role name.
                        string name = reader.GetString(1);
                        long orgId = reader.GetInt32(2);
                        string orgName = reader.GetString(3);
                        long roleid = reader.GetInt32(4);
                        string roleName = reader.GetString(5);
                        // Each RoleInfo carries its organization, so one role held in two
                        // organizations gives two entries.
                        var role = new RoleInfo()
                        {
                            RoleId = roleid,
                            RoleName = roleName,
                            OrgId = orgId,
                            OrgName = orgName
                        };

                        // All rows share the same user ID, so the list holds at most one entry.
                        // Its name is taken from the first row.
                        UserRoleLink userRoleLink = list.FirstOrDefault(a => a.Userid == userId);
                        // A found entry with Userid 0 counts as missing, so user ID 0 would add
                        // one entry per row.
                        if (userRoleLink == null || userRoleLink.Userid == 0)
                        {
                            userRoleLink = new UserRoleLink();
                            userRoleLink.Userid = userId;
                            userRoleLink.Username = name;
                            userRoleLink.RoleList = new List<RoleInfo>();
                            userRoleLink.RoleList.Add(role);
                            list.Add(userRoleLink);
                        }
                        else if (!userRoleLink.RoleList.Contains(role))
                        {
                            userRoleLink.RoleList.Add(role);
                        }
                    }
                }
                // Result stays null if reading fails partway.
                resultInfo.Result = list;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取岗位对应员工对应的用户对应组织下角色失败，失败原因：{0}", "00215132030035972", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetUserRoleByPostId", ex.Message, ex);
            }

            return resultInfo;
        }
        #endregion

        /// <summary>
        ///根据角色ID获取用户
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="roleId">角色ID</param>
        /// <returns></returns>
        public ResultInfo<List<long>> GetUserInfoByRoleId(Context ctx, long  roleId)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<long>> resultInfo = new ResultInfo<List<long>>(string.Empty, null, true);

            try
            {
                List<long> lstUserIds = new List<long>();
                // Returns each user who holds the role in any organization. DISTINCT removes users
                // who hold it in several organizations.
                string strSQL = @"select distinct usrorg.FUSERID from T_SEC_USERORG usrorg
                            inner join T_SEC_USERROLEMAP usrrol on usrorg.FENTITYID=usrrol.FENTITYID 
                            where usrrol.FROLEID=@FROLEID";
                // The role ID is bound as Int64.
                List<SqlParam> paramters = new List<SqlParam>()
                {
                    new SqlParam("@FROLEID", KDDbType.Int64, roleId)
                };

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // The value is read as Int32 and widened to long.
                        long newId = reader.GetInt32(0);
                        lstUserIds.Add(newId);
                    }
                }

                // Result stays null if reading fails partway.
                resultInfo.Result = lstUserIds;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("通过角色Id获取存在此角色的用户失败，失败原因：{0}", "00215132030035975", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetUserInfoByRoleId", ex.Message, ex);
            }

            return resultInfo;
        }


        /// <summary>
        /// 根据角色，和许可分组获取用户Id
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="RoleId">角色ID</param>
        /// <param name="GroupApp">许可分组</param>
        /// <returns></returns>
        public ResultInfo<List<long>> GetUserInfoByGroupId(Context ctx, long RoleId, string  GroupApp)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<long>> resultInfo = new ResultInfo<List<long>>(string.Empty, null, true);

            try
            {
                List<long> lstUserIds = new List<long>();

                // usrorg/usrrol find the users who hold @RoleID. usrorg2/usrrol2 list every role
                // those users hold in any of their organizations. rolper keeps only those other
                // roles (froleid != @RoleID) whose permission map has FFORBIDSTATUS 'A' and whose
                // fappgroup contains the group. The result is the users for whom the group is also
                // supplied by another role. Example: user 10 holds role 3 and role 8, and role 8
                // maps "G1,G2"; asking for role 3 and group G1 returns user 10.
                string strSQL = @"select distinct usrorg.FUSERID from T_SEC_USERORG usrorg
                             inner join T_SEC_USERROLEMAP usrrol on usrorg.FENTITYID=usrrol.FENTITYID
                             inner join T_SEC_USERORG usrorg2 on usrorg2.FUSERID=usrorg.FUSERID
                             inner join T_SEC_USERROLEMAP usrrol2 on usrorg2.FENTITYID=usrrol2.FENTITYID
                             inner join T_BOS_ROLEPERMISSIONMAP rolper on usrrol2.FROLEID=rolper.froleid  and rolper.FFORBIDSTATUS='A'
                             where usrrol.FROLEID=@RoleID and rolper.fappgroup like @GroupApp  and rolper.froleid!=@RoleID";

                List<SqlParam> paramters = new List<SqlParam>();
                paramters.Add(new SqlParam("@RoleID",KDDbType.Int64, RoleId));
                // The value is wrapped in % for a substring LIKE, so "G1" also matches a value
                // such as "G10,G2". Any % or _ inside GroupApp acts as a wildcard.
                paramters.Add(new SqlParam("@GroupApp", KDDbType.AnsiString, "%" + GroupApp + "%"));

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // Each user ID is read as Int32 and widened to long.
                        long userId = reader.GetInt32(0);
                        lstUserIds.Add(userId);
                    }
                }

                // Result stays null if reading fails partway.
                resultInfo.Result = lstUserIds;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("通过角色Id、许可分组获取对应用户是否有其它角色存在此分组失败，失败原因：{0}", "00215132030035976", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetUserInfoByGroupId", ex.Message, ex);
            }

            return resultInfo;
        }

        /// <summary>
        /// 通过岗位找到岗位角色映射中的角色(获取岗位对应的角色权限，集合--岗位角色权限映射)
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="postId">岗位Id</param>
        /// <param name="orgId">组织Id</param>
        /// <returns></returns>
        public ResultInfo<List<long>> GetRoleIdByPostId(Context ctx, long postId, long orgId)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<long>> resultInfo = new ResultInfo<List<long>>(string.Empty, null, true);
            try
            {
                List<long> lstRoleIds = new List<long>();
                // Reads the roles from post-role maps with FFORBIDSTATUS 'A' for the post. A role
                // is kept when its FATTRIBUTE is '0', or when it is '1' and its FBELONGORG equals
                // orgId. Example: roles 3 (attribute '0'), 4 (attribute '1', organization 100) and
                // 5 (attribute '1', organization 200) with orgId 100 give [3, 4].
                string strSql = @"SELECT DISTINCT MAPENTY.FROLEID FROM T_BOS_POSTROLEMAP MAP
                                INNER JOIN T_BOS_POSTROLEMAPENTITY MAPENTY ON MAP.FID=MAPENTY.FID AND MAP.FFORBIDSTATUS='A'
								INNER JOIN T_SEC_ROLE ROLE  ON ROLE.FROLEID=MAPENTY.FROLEID AND ( ROLE.FATTRIBUTE='0' OR (ROLE.FATTRIBUTE='1' and ROLE.FBELONGORG=@FBELONGORG))
                         WHERE MAP.FPOSTID=@FPOSTID ";
                // Both IDs are bound as Int64. The organization is used only in the role
                // condition, not to filter the post.
                List<SqlParam> paramters = new List<SqlParam>()
                {
                    new SqlParam("@FBELONGORG", KDDbType.Int64, orgId),
                    new SqlParam("@FPOSTID", KDDbType.Int64, postId)
                };

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql, paramters))
                {
                    while (reader.Read())
                    {
                        // Each role ID is read as Int32 and widened to long. DISTINCT keeps every
                        // ID unique.
                        long roleid = reader.GetInt32(0);
                        lstRoleIds.Add(roleid);
                    }
                }
                resultInfo.Result = lstRoleIds;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("通过岗位找到岗位角色映射中的角色信息失败，失败原因：{0}", "00215132030035977", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetRoleIdByPostId", ex.Message, ex);
            }

            return resultInfo;
        }

        /// <summary>
        /// 按组织过滤角色
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="roles">角色Id</param>
        /// <param name="orgId">组织Id</param>
        /// <returns></returns>
        public ResultInfo<List<long>> GetFiltRoleIdByOrgId(Context ctx, List<long> roles, long orgId)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<long>> resultInfo = new ResultInfo<List<long>>(string.Empty, null, true);
            try
            {
                List<long> lstRoleIds = new List<long>();
                // Builds the table-parameter subquery from the distinct role IDs.
                string sql = StringUtils.GetSqlWithCardinality(roles.Distinct().Count(), "@ROLEID", 1);
                // Applies the same FATTRIBUTE/FBELONGORG rule as GetRoleIdByPostId to the given
                // roles and also requires FFORBIDSTATUS 'A' on the role itself. Example: input [3,
                // 4, 5] with role 5 belonging to another organization gives [3, 4].
                string strSQL = @"select distinct FROLEID from  T_SEC_ROLE WHERE (FATTRIBUTE=0 or  (FATTRIBUTE='1' and FBELONGORG=@FBELONGORG)) AND FFORBIDSTATUS='A' AND EXISTS (" + sql + " WHERE b.FID=FROLEID)";
                List<SqlParam> paramters = new List<SqlParam>()
                {
                     new SqlParam("@FBELONGORG", KDDbType.Int32, orgId),
                    new SqlParam("@ROLEID", KDDbType.udt_inttable, roles.Distinct().ToArray())
                };
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // IDs come back as Int32 and are widened to long. DISTINCT removes
                        // duplicates.
                        long roleid = reader.GetInt32(0);

                        lstRoleIds.Add(roleid);

                    }
                }

                // Result stays null if reading fails partway.
                resultInfo.Result = lstRoleIds;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("通过岗位找到岗位角色映射中的角色信息失败，失败原因：{0}", "00215132030035977", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetRoleIdByPostId", ex.Message, ex);
            }

            return resultInfo;
        }

        /// <summary>
        /// 通过员工Id、岗位Id获取对应用户需要添加的角色
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="personId">员工Id</param>
        /// <param name="postId">岗位Id</param>
        /// <returns></returns>
        public ResultInfo<List<long>> GetAddRoleIdByPersonId(Context ctx, long personId, long postId)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<long>> resultInfo = new ResultInfo<List<long>>(string.Empty, null, true);

            try
            {
                List<long> lstRoleIds = new List<long>();
                // Takes the roles in the post's maps that have FFORBIDSTATUS 'A'. NOT EXISTS drops
                // each role that any user linked to the person already holds in any organization.
                // Example: the post maps roles [3, 4, 5] and the person's user holds 4 somewhere,
                // so the result is [3, 5]. If the person has no linked user, every mapped role is
                // returned.
                string strSql = @"select distinct FROLEID from T_BOS_POSTROLEMAP map
                                inner join T_BOS_POSTROLEMAPENTITY mapenty on map.FID=mapenty.FID and map.FPOSTID=@POSTID and map.FFORBIDSTATUS='A'
	                            and  not exists( 	select usrrol.froleid from  T_SEC_USER usr 
	                            inner join T_SEC_USERORG usrorg on usrorg.FUSERID=usr.FUSERID
                                inner join T_SEC_USERROLEMAP usrrol on usrorg.FENTITYID=usrrol.FENTITYID  
	                            where  usr.FLINKOBJECT=@PERSONID and mapenty.FROLEID=usrrol.FROLEID )";
                // Both IDs are bound as Int64. The person ID is matched against FLINKOBJECT.
                List<SqlParam> paramters = new List<SqlParam>()
                {
                    new SqlParam("@POSTID", KDDbType.Int64, postId),
                    new SqlParam("@PERSONID", KDDbType.Int64, personId)
                };
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql, paramters))
                {
                    while (reader.Read())
                    {
                        // Each role ID is read as Int32 and widened to long.
                        long roleid = reader.GetInt32(0);

                        lstRoleIds.Add(roleid);

                    }
                }
                // Result stays null if reading fails partway.
                resultInfo.Result = lstRoleIds;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("通过员工Id、岗位Id获取对应用户需要添加的角色失败，失败原因：{0}", "00215132030035978", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetAddRoleIdByPersonId", ex.Message, ex);
            }

            return resultInfo;
        }

        /// <summary>
        /// 通过员工Id,岗位id,组织Id找到需要删除角色信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="personId">员工Id</param>
        /// <param name="PostId">岗位Id</param>
        /// <param name="OrgId">组织Id</param>
        /// <returns></returns>
        public ResultInfo<List<long>> GetDelOrgRoleIdByPersonId(Context ctx, long personId, long PostId, long OrgId)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<long>> resultInfo = new ResultInfo<List<long>>(string.Empty, null, true);

            try
            {
                List<long> lstRoleIds = new List<long>();

                // Takes the roles in the post's maps that have FFORBIDSTATUS 'A'. NOT EXISTS drops
                // each role also mapped to a different post that has FFORBIDSTATUS 'A' and that
                // the person holds through a staff row with FFORBIDSTATUS 'A' in organization
                // OrgId. A role still granted by another post of the person in that organization
                // is therefore not returned. Example: post A maps [3, 4], the person also sits on
                // post B in the same organization, and B maps [4], so the result is [3].
                string strSql = @"  select distinct FROLEID from T_BOS_POSTROLEMAP map
                            inner join T_BOS_POSTROLEMAPENTITY mapenty on map.FID=mapenty.FID and map.FPOSTID=@POSTID and map.FFORBIDSTATUS='A'
	                        and  not exists( 	select 1 from T_BOS_POSTROLEMAP map1 
	                        inner join T_BOS_POSTROLEMAPENTITY mapenty1 on map1.FID=mapenty1.FID 
	                        inner join T_BD_STAFF staff on map1.FPOSTID=staff.FPOSTID  and map1.FFORBIDSTATUS='A' and staff.FFORBIDSTATUS='A'and staff.FPERSONID=@FPERSONID and  staff.FUSEORGID=@FUSEORGID and  map1.FPOSTID!=@POSTID
	                        where mapenty1.FROLEID=mapenty.FROLEID )";
                // The three IDs are bound as Int64. OrgId is compared only with the staff rows'
                // use organization.
                List<SqlParam> paramters = new List<SqlParam>()
                {
                    new SqlParam("@POSTID", KDDbType.Int64, PostId),
                    new SqlParam("@FPERSONID", KDDbType.Int64, personId),
                    new SqlParam("@FUSEORGID", KDDbType.Int64, OrgId)
                };

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql, paramters))
                {
                    while (reader.Read())
                    {
                        // Each role ID is read as Int32 and widened to long.
                        long roleid = reader.GetInt32(0);
                        lstRoleIds.Add(roleid);

                    }
                }
                // Result stays null if reading fails partway.
                resultInfo.Result = lstRoleIds;

            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("通过员工Id,岗位id找到需要删除角色信息失败，失败原因：{0}", "00215132030035979", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetDelRoleIdByPersonId", ex.Message, ex);
            }

            return resultInfo;
        }

        /// <summary>
        /// 通过员工Id,岗位id找到所有组织需要删除的角色信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="personId">员工Id</param>
        /// <param name="PostId">岗位Id</param>
        /// <param name="OrgId">组织Id</param>
        /// <returns></returns>
        public ResultInfo<List<long>> GetDelRoleIdByPersonId(Context ctx, long personId, long PostId, long OrgId)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<long>> resultInfo = new ResultInfo<List<long>>(string.Empty, null, true);

            try
            {
                List<long> lstRoleIds = new List<long>();

                // Takes the roles in the post's maps that have FFORBIDSTATUS 'A'. NOT EXISTS drops
                // each role that a user linked to the person holds in an organization other than
                // OrgId. The WHERE conditions on usrorg and usrrol discard rows where the left
                // joins found nothing, so only real assignments outside OrgId count. Example: the
                // post maps [3, 4], the user holds 4 in organization 200, and OrgId is 100, so the
                // result is [3].
                string strSql = @"   select distinct FROLEID from T_BOS_POSTROLEMAP map
                            inner join T_BOS_POSTROLEMAPENTITY mapenty on map.FID=mapenty.FID and map.FPOSTID=@FPOSTID and map.FFORBIDSTATUS='A'
	                        and  not exists( 	select usrrol.froleid from  T_SEC_USER usr 
	left join T_SEC_USERORG usrorg on usrorg.FUSERID=usr.FUSERID
    left join T_SEC_USERROLEMAP usrrol on usrorg.FENTITYID=usrrol.FENTITYID  
	where  usr.FLINKOBJECT=@FPERSONID and usrorg.FORGID!=@FORGID and mapenty.FROLEID=usrrol.FROLEID )";
                // The three IDs are bound as Int64, with the names @FPOSTID, @FPERSONID and
                // @FORGID used in the SQL.
                List<SqlParam> paramters = new List<SqlParam>()
                {
                    new SqlParam("@FPOSTID", KDDbType.Int64, PostId),
                    new SqlParam("@FPERSONID", KDDbType.Int64, personId),
                    new SqlParam("@FORGID", KDDbType.Int64, OrgId)
                };

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql, paramters))
                {
                    while (reader.Read())
                    {
                        // Each role ID is read as Int32 and widened to long.
                        long roleid = reader.GetInt32(0);
                        lstRoleIds.Add(roleid);

                    }
                }
                // Result stays null if reading fails partway.
                resultInfo.Result = lstRoleIds;

            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("通过员工Id,岗位id找到所有组织需要删除的角色信息失败，失败原因：{0}", "00215132030035980", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetDelRoleIdByPersonId", ex.Message, ex);
            }

            return resultInfo;
        }
    


        /// <summary>
        /// 通过员工获取对应的用户及其组织下的角色
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="personids">员工Ids</param>
        /// <returns></returns>
        public ResultInfo<List<UserRoleLink>> GetUserInfoBypersonID(Context ctx, List<int> personids)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<UserRoleLink>> resultInfo = new ResultInfo<List<UserRoleLink>>(string.Empty, null, true);
            try
            {

                // An empty list returns success with an explanatory message and a null Result,
                // without querying. A null list throws here and leads to the catch.
                if (personids.Count()==0)
                {
                    resultInfo.Successful = true;
                    resultInfo.Message = ResManager.LoadKDString("通过员工Id未找到对应的用户信息", "00215181000015706", SubSystemType.BOS);
                    return resultInfo;
                }

                // Builds the table-parameter subquery from the distinct person IDs.
                string sql = StringUtils.GetSqlWithCardinality(personids.Distinct().Count(), "@FPERSONID", 1);

                List<UserRoleLink> list = new List<UserRoleLink>();
                // The left joins keep users that have no organization, role or localized name;
                // those columns come back null. Each row is one user/organization/role
                // combination, with names in the context user's locale.
                string strSQL = @"select usr.FUSERID,usr.FNAME,usrrole.FROLEID,rolel.FNAME, usrorg.FORGID,orgl.FNAME, usr.FLINKOBJECT from t_sec_user usr 
                                left join T_SEC_USERORG usrorg  on usrorg.FUSERID=usr.FUSERID
                                left join T_SEC_USERROLEMAP usrrole on usrrole.FENTITYID =usrorg.FENTITYID
								left join T_ORG_ORGANIZATIONS_l orgl on orgl.FORGID=usrorg.FORGID and orgl.FLOCALEID=@FLOCALEID
								left join T_SEC_ROLE_L rolel on rolel.FROLEID=usrrole.FROLEID and rolel.FLOCALEID=@FLOCALEID
                                WHERE EXISTS (" + sql + " WHERE B.FID= usr.FLINKOBJECT)";
                List<SqlParam> paramters = new List<SqlParam>();
                // The locale is bound once and used by both name joins.
                paramters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID));
                paramters.Add(new SqlParam("@FPERSONID", KDDbType.udt_inttable, personids.Distinct().ToArray()));
             
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // userid
                        long userId = ObjectUtils.IsNullOrEmptyOrWhiteSpace(reader.GetValue(0)) ? 0 : reader.GetInt32(0);
                        string name = reader.GetString(1);
                        long roleid = ObjectUtils.IsNullOrEmptyOrWhiteSpace(reader.GetValue(2)) ? 0 : reader.GetInt32(2);
                        string roleName = ObjectUtils.IsNullOrEmptyOrWhiteSpace(reader.GetValue(3)) ? "" : reader.GetString(3);
                        long orgId = ObjectUtils.IsNullOrEmptyOrWhiteSpace(reader.GetValue(4)) ? 0 : reader.GetInt32(4);
                        string orgName = ObjectUtils.IsNullOrEmptyOrWhiteSpace(reader.GetValue(5)) ? "" : reader.GetString(5);
                        // FLINKOBJECT becomes the person ID for the user's entry.
                        long personid = ObjectUtils.IsNullOrEmptyOrWhiteSpace(reader.GetValue(6)) ? 0 : reader.GetInt32(6); 

                        // A user with no role gets a single RoleInfo with RoleId 0, OrgId 0 and
                        // empty names.
                        var role = new RoleInfo()
                        {
                            RoleId = roleid,
                            RoleName = roleName,
                            OrgId = orgId,
                            OrgName = orgName
                        };

                        // Groups by user. Name and PersonId come from that user's first row.
                        UserRoleLink userRoleLink = list.FirstOrDefault(a => a.Userid == userId);
                        // A found entry with Userid 0 counts as missing, so user ID 0 adds one
                        // entry per row.
                        if (userRoleLink == null || userRoleLink.Userid == 0)
                        {
                            userRoleLink = new UserRoleLink();
                            userRoleLink.Userid = userId;
                            userRoleLink.Username = name;
                            userRoleLink.PersonId = personid;
                            userRoleLink.RoleList = new List<RoleInfo>();
                            userRoleLink.RoleList.Add(role);
                            list.Add(userRoleLink);
                        }
                        else if (!userRoleLink.RoleList.Contains(role))
                        {
                            userRoleLink.RoleList.Add(role);
                        }
                    }
                }
                // Result stays null if reading fails partway.
                resultInfo.Result = list;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取岗位对应员工对应的用户对应组织下角色失败，失败原因：{0}", "00215132030035972", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetUserRoleByPostId", ex.Message, ex);
            }

            return resultInfo;
        }

        /// <summary>
        /// 通过员工获取员工所在岗位及岗位角色映射中的角色
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="personids">员工Ids</param>
        /// <returns></returns>
        public ResultInfo<List<PostRoleLink>> GetPersonInfoByPersonId(Context ctx, List<int> personids)
        {
            // Starts as a success with a null Result, which is set only after all rows are read.
            ResultInfo<List<PostRoleLink>> resultInfo = new ResultInfo<List<PostRoleLink>>(string.Empty, null, true);
            try
            {
                // Builds the table-parameter subquery from the distinct person IDs.
                string sql = StringUtils.GetSqlWithCardinality(personids.Distinct().Count(), "@FPERSONID", 1);

                List<PostRoleLink> list = new List<PostRoleLink>();
                // Joins the staff rows of the given persons to post-role maps with FFORBIDSTATUS
                // 'A', their roles, and the localized post, organization and role names. The inner
                // joins drop staff rows with no such map or with a missing name in the locale. The
                // staff forbid status is not filtered.
                string strSQL = @"select  staff.FPOSTID,postl.FNAME,staff.FUSEORGID,orgl.FNAME, prmap.FROLEID,rolel.FNAME,staff.FPERSONID from T_BD_STAFF staff
                                inner join T_BOS_POSTROLEMAP  pr on staff.FPOSTID=pr.FPOSTID and pr.FFORBIDSTATUS='A'
                                inner join T_BOS_POSTROLEMAPENTITY  prmap on prmap.fid=pr.fid
                                inner join T_SEC_ROLE_L rolel on prmap.FROLEID=rolel.FROLEID and rolel.FLOCALEID=@FLOCALEID
                                inner join T_ORG_ORGANIZATIONS_L orgl on orgl.FORGID=staff.FUSEORGID and orgl.FLOCALEID=@FLOCALEID
                                inner join T_ORG_POST_L postl on postl.FPOSTID=staff.FPOSTID and postl.FLOCALEID=@FLOCALEID
                                WHERE EXISTS (" + sql + " WHERE B.FID=staff.FPERSONID)";
                List<SqlParam> paramters = new List<SqlParam>();
                // The locale is bound once and used by all three name joins.
                paramters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32,  ctx.UserLocale.LCID));
                paramters.Add(new SqlParam("@FPERSONID", KDDbType.udt_inttable, personids.Distinct().ToArray()));
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paramters))
                {
                    while (reader.Read())
                    {
                        // Ordinals follow the SELECT list: 0 post, 1 post name, 2 organization, 3
                        // organization name, 4 role, 5 role name, 6 person.
                        int postid = reader.GetInt32(0);
                        string postName = reader.GetString(1);
                        long orgId = reader.GetInt32(2);
                        string orgName = reader.GetString(3);
                        long roleid = reader.GetInt32(4);
                        string roleName = reader.GetString(5);
                        long personid = reader.GetInt32(6);
                        // Each RoleInfo records the organization of the staff row it came from.
                        var role = new RoleInfo()
                        {
                            RoleId = roleid,
                            RoleName = roleName,
                            OrgId = orgId,
                            OrgName = orgName
                        }; 
                        // Groups by post ID only. PostName, OrgId, OrgName and PersonId are taken
                        // from the post's first row. Example: persons 5 and 9 both on post 20 give
                        // a single entry carrying the person ID of whichever row came first.
                        PostRoleLink postRoleLink = list.FirstOrDefault(a => a.PostId == postid );
                        // A found entry with PostId 0 counts as missing, so post ID 0 adds one
                        // entry per row.
                        if (postRoleLink == null || postRoleLink.PostId == 0)
                        {
                            postRoleLink = new PostRoleLink();
                            postRoleLink.PostId = postid;
                            postRoleLink.PostName = postName;
                            postRoleLink.OrgId = orgId;
                            postRoleLink.OrgName = orgName;
                            postRoleLink.PersonId = personid;
                            postRoleLink.RoleList = new List<RoleInfo>();
                            postRoleLink.RoleList.Add(role);
                            list.Add(postRoleLink);
                        }
                        else if (postRoleLink.RoleList.FirstOrDefault(a => a.RoleId == roleid) == null)
                        {
                            postRoleLink.RoleList.Add(role);
                        }
                    }
                }
                // Result stays null if reading fails partway.
                resultInfo.Result = list;
            }
            catch (Exception ex)
            {
                // The failure path clears the success flag and logs the exception.
                resultInfo.Successful = false;
                resultInfo.Message = string.Format(ResManager.LoadKDString("获取通过员工找到对应的员工信息失败，失败原因：{0}", "00215132030035981", SubSystemType.BOS), ex.Message);
                Logger.Error("BOS GetPersonInfoByPersonId", ex.Message, ex);
            }

            return resultInfo;
        }
        #endregion
        #endregion
    }
}
