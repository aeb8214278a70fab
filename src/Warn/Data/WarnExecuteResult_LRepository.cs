/*
 * Column layout for T_BAS_WARNEXECUTERESULT_L, which holds a per-locale warning name and execution
 * information for an execution result. Each row points at its result through FEXECUTERESULTID,
 * carries its language in FLOCALEID and has its own string key FPKID.
 */
using Kingdee.BOS.Util;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    /// <summary>
    ///预警执行结果
    /// </summary>
    public class WarnExecuteResult_LRepository : AbstractGuid18CacheRepository
    {

        public WarnExecuteResult_LRepository(Context ctx)
            : base(ctx)
        {
        }

        public override string PKName
        {
            // Keying on FPKID lets several locale rows share one FEXECUTERESULTID.
            get { return "FPKID"; }
        }

        public override DataTable CreateData()
        {
            return new DataTable()
                {
                    TableName = "T_BAS_WARNEXECUTERESULT_L",
                    Columns =
						{
							new DataColumn() {ColumnName = "FPKID", DataType = typeof (string)},
							new DataColumn() {ColumnName = "FEXECUTERESULTID", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FWARNNAME", DataType = typeof (string)},
							//内存溢出：大字段已经在这里存储了字符串；不用于序列化或者Json.Net
							new DataColumn() {ColumnName = "FEXECUTEINFO", DataType = typeof (string)},
                            new DataColumn() {ColumnName = "FLOCALEID", DataType = typeof (int)},
						}
                };
        }
    }
}
