/*
 * Builds rows for T_BAS_WARNUSERSUMMARY, each linking a user to a warning summary under one
 * light-app setting. AddSummaryResultUser fills the user, summary and setting columns and starts
 * FEDITSTATUS at 0 on each new row.
 */
using System.Data;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    /// <summary>
    /// 用户预警汇总
    /// </summary>
    public class LightAppUserSummaryRepository : AbstractInt64CacheRepository
    {
        public int LightAppSettingId { get; private set; }
        public LightAppUserSummaryRepository(Context ctx, int lightAppSettingId)
            : base(ctx)
        {
            LightAppSettingId = lightAppSettingId;
        }

        /// <summary>
        /// The key column here is FENTRYID, not the FID used by the sibling summary tables.
        /// </summary>
        public override string PKName
        {
            get { return "FENTRYID"; }
        }

        public override DataTable CreateData()
        {
            return new DataTable()
                {
                    TableName = "T_BAS_WARNUSERSUMMARY",
                    Columns =
						{
							new DataColumn() {ColumnName = "FENTRYID", DataType = typeof (long)},
							new DataColumn() {ColumnName = "FUSERID", DataType = typeof (long)},
							new DataColumn() {ColumnName = "FSUMMARYID", DataType = typeof (long)},
							new DataColumn() {ColumnName = "FLAPPSETID", DataType = typeof (int)},
                            new DataColumn() {ColumnName = "FEDITSTATUS", DataType = typeof (int)}
						}
                };
        }

        /// <summary>
        /// 增加一条执行用户的信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="summaryId"></param>
        public DataRow AddSummaryResultUser(long userId, long summaryId)
        {
            DataRow rowData = CreateNewRow();
            rowData["FUSERID"] = userId;
            rowData["FSUMMARYID"] = summaryId;
            rowData["FLAPPSETID"] = LightAppSettingId;
            rowData["FEDITSTATUS"] = 0;
            return rowData;
        }
    }
}
