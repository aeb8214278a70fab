/*
 * Column layout for T_BAS_WARNEXECUTEDETAIL_L, which holds per-locale copies of a detail's title,
 * content and remark. Each row names its detail by FDETAILID and its language by the integer
 * FLOCALEID, under its own string key FPKID.
 */
using System.Data;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    public class WarnExecuteResultDetial_LRepository : AbstractGuid18CacheRepository
    {
        public WarnExecuteResultDetial_LRepository(Context ctx)
            : base(ctx)
        {
        }

        public override string PKName
        {
            // FPKID, not FDETAILID, is the key, so several rows may share one FDETAILID.
            get { return "FPKID"; }
        }

        public override DataTable CreateData()
        {
            return new DataTable()
                {
                    TableName = "T_BAS_WARNEXECUTEDETAIL_L",
                    Columns =
                        {
                            new DataColumn() {ColumnName = "FPKID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FDETAILID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FTITLE", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FCONTENT", DataType = typeof (string)},
                            new DataColumn() { ColumnName = "FREMARK", DataType = typeof(string)},
                            new DataColumn() { ColumnName = "FLOCALEID", DataType = typeof(int)}
                        }
                };
        }



    }
}
