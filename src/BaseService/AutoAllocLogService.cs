/*
 * Copies the T_ORG_AUTOALLOCLOGINFO log into backup tables once it holds more rows than a user-set
 * limit. BackupToHistory reads the limit from the user parameter AutoAllocLogBackupCount, and
 * IsNeedBackup counts the header rows. WriteDataToHistory then replaces the four _bk tables with
 * fresh copies of the header, detail and _L tables. Run lets a scheduler start the same check. The
 * live tables are left as they are, so the backup holds only the latest snapshot.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.JSON;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.BaseService
{
    public class AutoAllocLogService : IAutoAllocLogService, IScheduleService
    {
        public void Run(Context ctx, Schedule schedule)
        {
            BackupToHistory(ctx, 0);
        }

        public bool BackupToHistory(Context ctx, int exceedCount)
        {
            // 获取自动分配备份的用户参数中的备份数量
            var userParameterService = ServiceHelper.GetService<IUserParameterService>();
            var config = userParameterService.Load(ctx, "AutoAllocLogBackupCount");
            if (string.IsNullOrWhiteSpace(config))
            {
                // With no saved parameter, nothing is checked and false is returned. A parameter
                // that exists but has no count falls back to 200.
                return false;
            }
            var jsonObj = KDObjectConverter.DeserializeObject<JSONObject>(config);
            int useSetCount = 0;
            if (jsonObj == null || jsonObj["count"] == null)
            {
                useSetCount = 200; //默认值是200
            }
            else
            {
                // If the value does not parse, useSetCount stays 0, so any non-empty log triggers
                // a backup.
                int.TryParse(jsonObj["count"].ToString(), out useSetCount);
            }

            if (IsNeedBackup(ctx, useSetCount))
            {
                WriteDataToHistory(ctx);
            }
            // True only means the check ran, whether or not a copy was made.
            return true;
        }

        private bool IsNeedBackup(Context ctx, int useSetCount)
        {
            const string sql = "select COUNT(*) AS COUNT from T_ORG_AUTOALLOCLOGINFO";
            using (IDataReader bizdata = DBUtils.ExecuteReader(ctx, sql))
            {
                while (bizdata.Read())
                {
                    int totalCount = 0;
                    var btnCountObj = bizdata["COUNT"].ToString();
                    int.TryParse(btnCountObj.ToString(), out totalCount);

                    // The test is strictly greater: with the default of 200, 201 rows are backed
                    // up and 200 are not.
                    if (totalCount > useSetCount)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void WriteDataToHistory(Context ctx)
        {
            // Truncating first keeps each backup table to one snapshot instead of adding copies on
            // top of earlier ones.
            DBUtils.Execute(ctx, "TRUNCATE TABLE  T_ORG_AUTOALLOCLOGINFO_bk", null);
            DBUtils.Execute(ctx, "TRUNCATE TABLE  T_ORG_AUTOALLOCLOGINFO_bk_L", null);
            DBUtils.Execute(ctx, "TRUNCATE TABLE  T_ORG_AUTOALLOCLOGDETAIL_bk", null);
            DBUtils.Execute(ctx, "TRUNCATE TABLE  T_ORG_AUTOALLOCLOGDETAIL_bk_L", null);

            DBUtils.Execute(ctx, "insert T_ORG_AUTOALLOCLOGINFO_bk select * from T_ORG_AUTOALLOCLOGINFO", null);
            DBUtils.Execute(ctx, "insert T_ORG_AUTOALLOCLOGINFO_bk_L select * from T_ORG_AUTOALLOCLOGINFO_L", null);
            DBUtils.Execute(ctx, "insert T_ORG_AUTOALLOCLOGDETAIL_bk select * from T_ORG_AUTOALLOCLOGDETAIL", null);
            DBUtils.Execute(ctx, "insert T_ORG_AUTOALLOCLOGDETAIL_bk_L select * from T_ORG_AUTOALLOCLOGDETAIL_L", null);
        }
    }
}
