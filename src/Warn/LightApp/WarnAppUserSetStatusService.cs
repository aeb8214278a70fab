/*
 * Records whether a user has turned a warning light-app setting on or off, one row per user and
 * setting in T_BAS_WARNAPPUSERSETSTATUS. It tries an UPDATE first, and if that changes any row
 * count other than one, it draws a new id from the table's sequence and inserts a row instead.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.LightApp
{
    public class WarnAppUserSetStatusService
    {
        /// <summary>
        /// 设置启用状态
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userId"></param>
        /// <param name="appSettingId"></param>
        /// <param name="isEnable"></param>
        /// <returns></returns>
        public bool SetEnableStatus(Kingdee.BOS.Context ctx,long userId,int appSettingId,bool isEnable)
        {
            // The flag is stored as the string "1" or "0", and the database clock stamps the
            // modify time.
            string upInfoSql = $@"UPDATE T_BAS_WARNAPPUSERSETSTATUS SET FISENABLE=@FISENABLE,FMODIFYTIME=GETDATE() WHERE FLAPPSETID=@FLAPPSETID AND FUSERID=@FUSERID";
            var parameters = new List<SqlParam>
            {
                new SqlParam("@FISENABLE", KDDbType.AnsiString, isEnable?"1":"0"),
                new SqlParam("@FLAPPSETID", KDDbType.Int32, appSettingId),
                new SqlParam("@FUSERID", KDDbType.Int64, userId)
            };
            // Execute returns the affected row count, for example 0 when this user and setting
            // have no row yet.
            int upNums = DBUtils.Execute(ctx, upInfoSql, parameters.ToList());
            if (upNums != 1)
            {
                // Requests one value from the sequence, so First() takes that single id.
                long seqId = Kingdee.BOS.Contracts.ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_WARNAPPUSERSETSTATUS", 1).First();
                string inInfoSql = $@"INSERT INTO T_BAS_WARNAPPUSERSETSTATUS (FID, FUSERID, FLAPPSETID, FISENABLE,FCREATETIME,FMODIFYTIME) VALUES(@FID, @FUSERID, @FLAPPSETID, @FISENABLE,GETDATE(),GETDATE())";
                parameters = new List<SqlParam>
                {
                    new SqlParam("@FID", KDDbType.Int64, seqId),
                    new SqlParam("@FUSERID", KDDbType.Int64, userId),
                    new SqlParam("@FLAPPSETID", KDDbType.Int32, appSettingId),
                    new SqlParam("@FISENABLE", KDDbType.AnsiString, isEnable?"1":"0")
                };
                upNums = DBUtils.Execute(ctx, inInfoSql, parameters.ToList());
                // The result now reflects only whether the insert added exactly one row.
                return upNums == 1;
            }
            // Exactly one updated row counts as success, and nothing is inserted.
            return true;
        }
    }
}
