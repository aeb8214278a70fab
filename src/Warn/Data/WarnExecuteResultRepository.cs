/*
 * Column layout for T_BAS_WARNEXECUTERESULT, one row per warning execution, keyed by the string
 * FEXECUTERESULTID that the detail and locale tables also carry. Besides the warning object, id,
 * name and bill number, each row holds start and end times, time consumed, status, type, execution
 * information and warning level.
 */
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Util;
using System;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    /// <summary>
    ///预警执行结果
    /// </summary>
    public class WarnExecuteResultRepository : AbstractGuid18CacheRepository
    {
        public WarnExecuteResultRepository(Context ctx)
            : base(ctx)
        {
        }

        public override string PKName
        {
            get { return "FEXECUTERESULTID"; }
        }

        public override DataTable CreateData()
        {
            // Only the two time columns are DateTime; FTIMECONSUMING and FEXECUTESTATUS are
            // strings, so callers must supply them as text.
            return new DataTable()
            {
                TableName = "T_BAS_WARNEXECUTERESULT",
                Columns =
						{//内存溢出：大字段已经在这里存储了字符串；不用于序列化或者Json.Net
						    new DataColumn() {ColumnName = "FEXECUTERESULTID", DataType = typeof (string)},
						    new DataColumn() {ColumnName = "FWARNOBJECT", DataType = typeof (string)},
						    new DataColumn() {ColumnName = "FWARNID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FWARNNAME", DataType = typeof (string)},
						    new DataColumn() {ColumnName = "FWARNBILLNO", DataType = typeof (string)},
						    new DataColumn() {ColumnName = "FEXECUTESTARTTIME", DataType = typeof (DateTime)},
						    new DataColumn() {ColumnName = "FEXECUTEENDTIME", DataType = typeof (DateTime)},
						    new DataColumn() {ColumnName = "FTIMECONSUMING", DataType = typeof (string)},
						    new DataColumn() {ColumnName = "FEXECUTESTATUS", DataType = typeof (string)},
						    new DataColumn() {ColumnName = "FEXECUTETYPE", DataType = typeof (string)},
						    new DataColumn() {ColumnName = "FEXECUTEINFO", DataType = typeof (string)},//大字段
						    new DataColumn() {ColumnName = "FWARNLEVEL", DataType = typeof (string)},                            
						}
            };
        }
    }
}
