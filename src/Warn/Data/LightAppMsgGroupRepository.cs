/*
 * Builds rows for T_BAS_WARNLIGHTAPPMSGGROUP, a link table whose rows tie a message summary row, a
 * summary id and a message id together under a long FID key. Unlike the other light-app
 * repositories, it takes no setting id.
 */
using System.Data;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    /// <summary>
    /// 分组
    /// </summary>
    public class LightAppMsgGroupRepository : AbstractInt64CacheRepository
    {
        public LightAppMsgGroupRepository(Context ctx)
            : base(ctx)
        {
        }

        public override string PKName
        {
            get { return "FID"; }
        }

        public override DataTable CreateData()
        {
            return new DataTable()
                {
                    TableName = "T_BAS_WARNLIGHTAPPMSGGROUP",
                    Columns =
						{
							new DataColumn() {ColumnName = "FID", DataType = typeof (long)},							
                            new DataColumn() {ColumnName = "FMSGSUMMARYID", DataType = typeof (long)},
							new DataColumn() {ColumnName = "FSUMMARYID", DataType = typeof (long)},
							new DataColumn() {ColumnName = "FMSGID", DataType = typeof (long)}
						}
                };
        }

        /// <summary>
        /// 添加一条结果
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="summaryId"></param>
        /// <param name="msgSummaryId"></param>
        /// <param name="msgId"></param>
        public DataRow AddSummaryUserMessage(long userId, long summaryId, long msgSummaryId, long msgId)
        {
            // Only the three link columns are filled; the key column FID is not assigned by this
            // method.
            DataRow rowdata = CreateNewRow();
            rowdata["FSUMMARYID"] = summaryId;
            rowdata["FMSGSUMMARYID"] = msgSummaryId;
            rowdata["FMSGID"] = msgId;
            return rowdata;
        }
    }
}
