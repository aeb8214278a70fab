/*
 * Column layout for T_BAS_WARNEXECUTEDETAIL, whose rows belong to a warning execution through
 * FEXECUTERESULTID. Each row records a key value, title, content, send mode and type, sender and
 * receiver accounts, receiver id, send status, warning level and remark. Every column is typed as
 * string, the key FDETAILID included. No row helper is defined, so callers fill rows through the
 * inherited members.
 */
using Kingdee.BOS.Util;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    public class WarnExecuteResultDetialRepository : AbstractGuid18CacheRepository
    {
        public WarnExecuteResultDetialRepository(Context ctx)
            : base(ctx)
        {
        }

        public override string PKName
        {
            // FDETAILID is the key column; T_BAS_WARNEXECUTEDETAIL_L carries the same column name
            // so its rows can refer to a detail row.
            get { return "FDETAILID"; }
        }

        public override DataTable CreateData()
        {
            return new DataTable()
                {
                    TableName = "T_BAS_WARNEXECUTEDETAIL",
                    Columns =
                        {
                            new DataColumn() {ColumnName = "FDETAILID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FEXECUTERESULTID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FKEYVALUE", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FTITLE", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FCONTENT", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FSENDMODE", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FOBJECTTYPEID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FSENDTYPE", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FSENDERACCOUNT", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FRECVEIVERACCOUNT", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FRECEIVERID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FSENDSTATUS", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FWARNLEVEL", DataType = typeof (string)},
                            new DataColumn() { ColumnName = "FREMARK", DataType = typeof(string) }
                        }
                };
        }
    }
}
