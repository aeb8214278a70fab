/*
 * Builds rows for T_BAS_WARNAPPMSGSUMMARY, each holding one group's summed value for a light-app
 * setting. The key column is FID, and the setting id fixed in the constructor is written to
 * FLAPPSETID on every row that AddMsgSummary creates. Besides the group value, its display text
 * and the sum, each row records the group form id and the names of the grouping and sum fields.
 */
using System.Data;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    public class LightAppMessageSummaryRepository : AbstractInt64CacheRepository
    {
        public int LightAppSettingId { get; private set; }
        public LightAppMessageSummaryRepository(Context ctx, int lightAppSettingId)
            : base(ctx)
        {
            LightAppSettingId = lightAppSettingId;
        }

        public override string PKName
        {
            get { return "FID"; }
        }

        public override DataTable CreateData()
        {
            return new DataTable()
                {
                    TableName = "T_BAS_WARNAPPMSGSUMMARY",
                    Columns =
						{
							new DataColumn() {ColumnName = "FID", DataType = typeof (long)},//主键
							new DataColumn() {ColumnName = "FSUMMARYID", DataType = typeof (long)},//汇总ID
							new DataColumn() {ColumnName = "FLAPPSETID", DataType = typeof (int)},//轻应用集ID
						    new DataColumn() {ColumnName = "FGROUPVALUE", DataType = typeof (string)},//分组值
                            new DataColumn() {ColumnName = "FGROUPDISPLAY", DataType = typeof (string)},//分组显示值
						    new DataColumn() {ColumnName = "FSUMVALUE", DataType = typeof (string)},//汇总值

                            new DataColumn() {ColumnName = "FGROUPFORMID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FGRFIELDNAME", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FSUMVALUENAME", DataType = typeof (string)},
						}
                };
        }



        /// <summary>
        /// 添加汇总值
        /// </summary>
        /// <param name="summaryId"></param>
        /// <param name="groupValue"></param>
        /// <param name="sumvalue"></param>
        /// <returns></returns>
        public DataRow AddMsgSummary(long summaryId, string groupValue, string sumvalue, string groupDislplay = "",
            string groupFieldName = "", string sumFieldName = "", string groupFormId = "")
        {
            // Every column except FID is assigned, and the optional arguments default to empty
            // strings, so AddMsgSummary(5, "A", "100") stores "" rather than DBNull in
            // FGROUPDISPLAY, FGRFIELDNAME, FGROUPFORMID and FSUMVALUENAME. The signature places
            // sumFieldName before groupFormId, so positional callers must follow that order.
            DataRow rowData = CreateNewRow();
            rowData["FSUMMARYID"] = summaryId;
            rowData["FLAPPSETID"] = LightAppSettingId;
            rowData["FGROUPVALUE"] = groupValue;
            rowData["FSUMVALUE"] = sumvalue;
            rowData["FGROUPDISPLAY"] = groupDislplay;

            rowData["FGRFIELDNAME"] = groupFieldName;
            rowData["FGROUPFORMID"] = groupFormId;
            rowData["FSUMVALUENAME"] = sumFieldName;
            return rowData;
        }
    }
}
