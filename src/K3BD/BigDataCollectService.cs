/*
 * Writes usage statistics for four measures into statistic tables: the client type at sign-in,
 * users who count as finance users, the page mode a user chooses, and which online functions are
 * used. Each method opens its own DBService and runs one or two SQL statements, so no state is
 * shared between calls and they can run in any order. Finance users are tracked as rows with role
 * type '1'; DeleteFinUserList clears them all, after which the record methods will insert again.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.K3BD;
using Kingdee.BOS.Contracts.K3BD;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Kingdee.BOS.App.Core.K3BD
{
    /// <summary>
    /// 大数据采集服务实现
    /// </summary>
    public class BigDataCollectService : IBigDataCollectService
    {
        #region "口径1：记录客户端类型" 
        /// <summary>
        /// Saves one row per call with the current user, passport, client type, authentication type
        /// and the day. If the statistic table does not exist it returns without writing anything.
        /// </summary>
        public void RecordClientType(Context ctx, int authenticationType)
        {
            DBService dbService = new DBService();
            if (!dbService.IsExistTable(ctx, "T_BAS_CLIENTTYPESTATISTIC"))
            {
                return;
            }

            // One new sequence value is requested for the row id. If the returned array is empty,
            // FirstOrDefault gives 0.
            int[] ids = dbService.GetSequenceInt32(ctx, "T_BAS_CLIENTTYPESTATISTIC", 1);
            List<SqlParam> ps = new List<SqlParam>()
            {
                new SqlParam("@FID",  KDDbType.Int32, ids.FirstOrDefault()),
                new SqlParam("@FUSERID",  KDDbType.Int64, ctx.UserId),
                new SqlParam("@FPASSPORTID",  KDDbType.AnsiString, ctx.KDPassportId),
                new SqlParam("@FCLIENTTYPE",  KDDbType.Int32, (int)ctx.ClientType),
                new SqlParam("@FAUTHENTICATIONTYPE",  KDDbType.Int32, authenticationType),
                new SqlParam("@FSTCDATE",  KDDbType.AnsiString, DateTime.Now.ToString("yyyyMMdd")),
            };

            // The insert has no column list, so the parameter order must match the table's column
            // order.
            string sql = " insert into T_BAS_CLIENTTYPESTATISTIC values(@FID, @FUSERID, @FPASSPORTID, @FCLIENTTYPE, @FAUTHENTICATIONTYPE, @FSTCDATE)";
            dbService.Execute(ctx, sql, ps);
        }
        #endregion

        #region "口径2：财务用户活跃数" 
        /// <summary>
        /// Returns ids of roles that have a granted entry on the general ledger subsystem, filtered
        /// by the enum items at sequence 1 for the group and sequence 0 for the status. There is no
        /// DISTINCT, so a role that matches through several permission entries appears once per
        /// entry.
        /// </summary>
        public List<int> QueryFinRoleList(Context ctx)
        {
            DBService dbService = new DBService();
            List<int> roleIds = new List<int>();

            string sRoleSql = @"select r1.FROLEID
            from t_SEC_SysPermissionInfo p1
            inner join t_SEC_SysPermissionInfoEntry p2 on p1.FID= p2.FID 
            inner join t_sec_role r1 on p1.FRoleID = r1.FRoleID --角色
            inner join t_meta_subsystem s1 on p1.FSUBSYSTEMID = s1.FID and s1.FID='GL' --子系统 --GL:总账子系统
            inner join T_META_FORMENUMITEM e1 on e1.FValue=p2.FGROUP and e1.fid='af6f30ae-8ad4-45d5-9fa9-6da06a690e2c' and e1.FSEQ=1 --枚举值表 是否有权的枚举 --1：查询
            inner join T_META_FORMENUMITEM e3 on e3.FValue=p2.FPERMISSIONSTATUS and e3.fid='a1d6b10c-87d4-4fb0-97f8-3fa983f50c44' and e3.FSEQ=0 --枚举值表 是否有权的枚举 --0：有权
            ";

            DynamicObjectCollection roleList = dbService.ExecuteDynamicObject(ctx, sRoleSql);
            foreach (var item in roleList)
            {
                roleIds.Add(Convert.ToInt32(item["FROLEID"]));
            }
            return roleIds;
        }

        /// <summary>
        /// Marks a user as a finance user with role type 1, but only when the user has no such row
        /// yet. If the count query returns no row, nothing is inserted.
        /// </summary>
        [Obsolete("userId格式不对使用新接口：RecordFinUserByLongId")]
        public void RecordFinUser(Context ctx, int userId)
        {
            DBService dbService = new DBService();

            string sSql = string.Format("select count(1) as counts from T_BAS_USERROLERECORD where FUSERID={0} AND FROLETYPE='1'", userId);
            DynamicObject user = dbService.ExecuteDynamicObject(ctx, sSql).FirstOrDefault();
            if (user != null && user["counts"] != null && Convert.ToInt32(user["counts"]) < 1)
            {
                int[] ids = dbService.GetSequenceInt32(ctx, "T_BAS_USERROLERECORD", 1);
                int id = ids.FirstOrDefault();

                // Unlike the long-id version, this insert names no columns, so it depends on the
                // table's column order.
                string sInsert = string.Format("insert into T_BAS_USERROLERECORD values({0}, {1}, 1)",
                    id, userId);

                dbService.Execute(ctx, sInsert);
            }
        }

        /// <summary>
        /// Does the same check-then-insert as RecordFinUser but takes a 64-bit user id and names
        /// the target columns explicitly.
        /// </summary>
        public void RecordFinUserByLongId(Context ctx, long userId)
        {
            DBService dbService = new DBService();

            string sSql = string.Format("select count(1) as counts from T_BAS_USERROLERECORD where FUSERID={0} AND FROLETYPE='1'", userId);
            DynamicObject user = dbService.ExecuteDynamicObject(ctx, sSql).FirstOrDefault();
            if (user != null && user["counts"] != null && Convert.ToInt32(user["counts"]) < 1)
            {
                int[] ids = dbService.GetSequenceInt32(ctx, "T_BAS_USERROLERECORD", 1);
                int id = ids.FirstOrDefault();

                string sInsert = string.Format("insert into T_BAS_USERROLERECORD(FID,FUSERID,FROLETYPE) values({0}, {1}, 1)",
                    id, userId);
                dbService.Execute(ctx, sInsert);
            }
        }

        /// <summary>
        /// Joins users to their role-type-1 rows and returns each finance user's passport id, user
        /// id and name (as FUserName).
        /// </summary>
        public DynamicObjectCollection QueryFinUserList(Context ctx)
        {
            DBService dbService = new DBService();

            string sSql = " select a.FKDPASSPORTID, a.FUSERID, a.FNAME as FUserName from t_sec_user a "
                        + " inner join T_BAS_USERROLERECORD b on a.fuserid=b.fuserid and b.froletype='1' ";

            DynamicObjectCollection fields = dbService.ExecuteDynamicObject(ctx, sSql);
            return fields;
        }

        /// <summary>
        /// Removes every finance-user row. The next RecordFinUser or RecordFinUserByLongId call for
        /// a user will then insert again.
        /// </summary>
        public void DeleteFinUserList(Context ctx)
        {
            DBService dbService = new DBService();
            string sSql = " delete from T_BAS_USERROLERECORD where froletype='1' ";

            dbService.Execute(ctx, sSql);
        }
        #endregion

        #region "口径3：用户页面模式记录" 
        /// <summary>
        /// Saves one row per call with the user, passport, client type, the numeric value of the
        /// page-mode enum and the yyyyMMdd day. This method does not check that the table exists
        /// first.
        /// </summary>
        public void RecordUIPatterns(Context ctx, UIPatterns p)
        {
            DBService dbService = new DBService();

            int[] ids = dbService.GetSequenceInt32(ctx, "T_BAS_UIPATTERNSTATISTIC", 1);
            string sSql = " insert into T_BAS_UIPATTERNSTATISTIC values(@FID, @FUSERID, @FPASSPORTID, @FCLIENTTYPE, @FUIPATTERN, @FSTCDATE) ";
            List<SqlParam> ps = new List<SqlParam>();
            ps.Add(new SqlParam("@FID", KDDbType.Int32, ids.FirstOrDefault()));
            ps.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
            ps.Add(new SqlParam("@FPASSPORTID", KDDbType.AnsiString, ctx.KDPassportId));
            ps.Add(new SqlParam("@FCLIENTTYPE", KDDbType.Int32, (int)ctx.ClientType));
            ps.Add(new SqlParam("@FUIPATTERN", KDDbType.Int32, (int)p));
            ps.Add(new SqlParam("@FSTCDATE", KDDbType.AnsiString, DateTime.Now.ToString("yyyyMMdd")));

            dbService.Execute(ctx, sSql, ps);
        }
        #endregion

        #region "口径4：在线功能统计：调用指定接口时传入要统计的功能"  
        /// <summary>
        /// Saves only the action's enum value and the day, so these rows carry no user or client
        /// information.
        /// </summary>
        public void RecordOnlineActions(Context ctx, OnlineActions action)
        {
            DBService dbService = new DBService();

            int[] ids = dbService.GetSequenceInt32(ctx, "T_BAS_ONLINEACTIONSTATISTIC", 1);
            string sSql = " insert into T_BAS_ONLINEACTIONSTATISTIC values(@FID, @FACTIONTYPE, @FSTCDATE) ";
            List<SqlParam> ps = new List<SqlParam>();
            ps.Add(new SqlParam("@FID", KDDbType.Int32, ids.FirstOrDefault()));
            ps.Add(new SqlParam("@FACTIONTYPE", KDDbType.Int32, (int)action));
            ps.Add(new SqlParam("@FSTCDATE", KDDbType.AnsiString, DateTime.Now.ToString("yyyyMMdd")));

            dbService.Execute(ctx, sSql, ps);
        }
        #endregion
    }
}
