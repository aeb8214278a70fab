/*
 * Builds rows for T_BAS_WARNLIGHTAPPSUMMARY, one per recorded result of a warning solution under a
 * light-app setting. The solution id and setting id are fixed when the repository is created.
 * AddSummaryResult stamps both onto each row, together with the creator, a creation time and
 * optional content.
 */
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    /// <summary>
    /// 记录总结
    /// </summary>
    public class LightAppSummaryRepository : AbstractInt64CacheRepository
    {
        /// <summary>
        /// 方案ID
        /// </summary>
        public string WarnSolutionID { get; private set; }
        /// <summary>
        /// Set once in the constructor and written to FLAPPSETID on every row.
        /// </summary>
        public int LightAppSettingId { get; private set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="warnSolutionID">方案ID</param>
        public LightAppSummaryRepository(Context ctx, string warnSolutionID, int lightAppSettingId)
            : base(ctx)
        {
            WarnSolutionID = warnSolutionID;
            LightAppSettingId = lightAppSettingId;
        }

        public override string PKName
        {
            get { return "FID"; }
        }

        /// <summary>
        /// 创建数据表
        /// </summary>
        /// <returns></returns>
        public override DataTable CreateData()
        {
            return new DataTable()
            {
                TableName = "T_BAS_WARNLIGHTAPPSUMMARY",
                Columns =
						{
							new DataColumn() {ColumnName = "FID", DataType = typeof (long)},
                            new DataColumn() {ColumnName = "FWARNSOLUTIONID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FLAPPSETID", DataType = typeof (int)},  
							new DataColumn() {ColumnName = "FCREATEID", DataType = typeof (int)},
							new DataColumn() {ColumnName = "FCREATETIME", DataType = typeof (DateTime)},
							new DataColumn() {ColumnName = "FRESULTKEYVALUE", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FCONTENT", DataType = typeof (string)},
						}
            };
        }

        /// <summary>
        /// 增加一条执行用户的信息
        /// </summary>
        public DataRow AddSummaryResult(string resultKeyValue, long createId, string content = "")
        {
            // FCREATETIME takes DateTime.Now, the server's local time when the row is built rather
            // than when it is saved. Content defaults to "", so this method never leaves FCONTENT
            // as DBNull.
            DataRow rowData = CreateNewRow();
            rowData["FRESULTKEYVALUE"] = resultKeyValue;
            rowData["FWARNSOLUTIONID"] = WarnSolutionID;
            rowData["FLAPPSETID"] = LightAppSettingId;
            rowData["FCREATETIME"] = DateTime.Now;
            rowData["FCREATEID"] = createId;
            rowData["FCONTENT"] = content;
            return rowData;
        }
    }
}
