/*
 * Builds rows for T_BAS_WARNLIGHTAPPMSG, one per light-app message, each tagged with the light-app
 * setting id given at construction. PKName names FMSGID as the long key column, and AddMessage
 * fills the other three columns.
 */
using System.Data;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    public class LightAppMessageRepository : AbstractInt64CacheRepository
    {
        public int LightAppSettingId { get; private set; }
        public LightAppMessageRepository(Context ctx, int lightAppSettingId)
            : base(ctx)
        {
            LightAppSettingId = lightAppSettingId;
        }

        public override string PKName
        {
            get { return "FMSGID"; }
        }

        public override DataTable CreateData()
        {
            return new DataTable()
                {
                    TableName = "T_BAS_WARNLIGHTAPPMSG",
                    Columns =
						{
							new DataColumn() {ColumnName = "FMSGID", DataType = typeof (long)},
							new DataColumn() {ColumnName = "FSUMMARYID", DataType = typeof (long)},
							new DataColumn() {ColumnName = "FLAPPSETID", DataType = typeof (int)},
						    new DataColumn() {ColumnName = "FRESULTKEYVALUE", DataType = typeof (string)}
						}
                };
        }

        /// <summary>
        /// 添加一条消息记录值
        /// </summary>
        /// <param name="summaryId"></param>
        /// <param name="resultKeyvalue"></param>
        public DataRow AddMessage(long summaryId, string resultKeyvalue)
        {
            // Every column except the key FMSGID is set here: summaryId goes to FSUMMARYID, and
            // FLAPPSETID is always this repository's LightAppSettingId.
            DataRow rowData = CreateNewRow();
            rowData["FSUMMARYID"] = summaryId;
            rowData["FLAPPSETID"] = LightAppSettingId;
            rowData["FRESULTKEYVALUE"] = resultKeyvalue;
            return rowData;
        }
    }
}
