/*
 * Generates re-runnable CREATE TABLE scripts for the given tables. For each table it reads the
 * existing column schema through a one-row query. Each column's name, type, length, scale, default
 * and nullability become one column definition. A second helper runs a statement and returns its
 * first result table. Both methods go through DBUtils using the object's Context.
 */
using System.Data;
using System.Text;

using Kingdee.BOS.AppServer;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.App.Core.SQLScript
{
    /// <summary>
    /// 建表脚本生成器
    /// </summary>
    public class CreateTableSQLScriptBuilder : AppServerObject
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="ctx">上下文</param>
        public CreateTableSQLScriptBuilder(Kingdee.BOS.Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// 根据指定的表，生成建表脚本，要求ODBC标准
        /// </summary>
        /// <param name="tableNams">表名</param>
        /// <returns></returns>
        public string GenCreateTableSQL(string[] tableNams)
        {
            StringBuilder sbCreateTable = new StringBuilder(); //生成的SQL代码
            for (int i = 0, n = tableNams.Length; i < n; i++)
            {
                // Each table is guarded by an existence check against KSQL_USERTABLES, so running
                // the script again skips tables that already exist.
                sbCreateTable.Append("IF NOT EXISTS (SELECT * FROM KSQL_USERTABLES WHERE KSQL_TABNAME = '").Append(tableNams[i]).Append("')");
                sbCreateTable.Append("\r\n");
                sbCreateTable.Append("CREATE TABLE ").Append(tableNams[i]).Append("(");
                // Only the reader's schema is used; top 1 keeps the read small while still
                // exposing the column metadata.
                using (IDataReader rdr = DBUtils.ExecuteReader(Context, "select top 1 * from " + tableNams[i]))
                {
                    DataTable schema = rdr.GetSchemaTable();
                    foreach (DataRow c in schema.Rows)
                    {
                        sbCreateTable.Append("\r\n");
                        // Here type holds the column name and name holds the data type name; the
                        // column name is written first, then the type.
                        string type = c["ColumnName"].ToString();
                        string name = c["DataTypeName"].ToString();
                        int size = (int)c["ColumnSize"];
                        int scale = (int)c["NumericScale"];
                        // nul is 1 for columns that disallow nulls, which later adds NOT NULL to
                        // the definition.
                        int nul = (bool)c["AllowDBNull"] ? 0 : 1;
                        string defValue = c["DefaultValue"].ToString();

                        sbCreateTable.Append(type).Append(" ");
                        // An identity column is written as plain INT, so the identity property is
                        // not carried into the script.
                        if (StringUtils.EqualsIgnoreCase(name, "int identity"))
                        {
                            sbCreateTable.Append("INT");
                        }
                        else
                        {
                            sbCreateTable.Append(name);
                        }
                        //长度大于0的属性，且不是INT类型的，需要设置其长度，DATETIME类型的长度单位不是1，而且不能设置长度值。
                        if (size > 0 && !StringUtils.EqualsIgnoreCase(name, "INT") && !StringUtils.EqualsIgnoreCase(name, "DATETIME") && !StringUtils.EqualsIgnoreCase(name, "int identity"))
                        {
                            // For example, a column of size 100 and scale 0 gives (100), while
                            // size 18 and scale 2 gives (18,2).
                            sbCreateTable.Append("(").Append(size);
                            if (scale > 0)
                            {
                                sbCreateTable.Append(",").Append(scale);
                            }
                            sbCreateTable.Append(")");
                        }
                        //有默认值的需要加上默认值
                        if (!string.IsNullOrEmpty(defValue))
                        {
                            sbCreateTable.Append(" DEFAULT ").Append(defValue);
                        }
                        //不为空的字段需要加上非空定义
                        if (nul == 1)
                        {
                            sbCreateTable.Append(" NOT NULL");
                        }
                        sbCreateTable.Append(",");
                    }
                    // With no columns, this would remove the opening parenthesis instead of a
                    // comma.
                    sbCreateTable.Length--; //去掉最后一列后的逗号
                    sbCreateTable.Append("\r\n");
                    sbCreateTable.Append(");");
                    sbCreateTable.Append("\r\n");
                    sbCreateTable.Append("\r\n");
                }
            }
            return sbCreateTable.ToString();
        }
        /// <summary>
        /// 根据SELECT语句返回DataTable
        /// </summary>
        /// <param name="statement">要执行的SQL语句</param>
        /// <returns>返回SQL语句执行的结果</returns>
        public DataTable GetTableBySQL(string statement)
        {
            DataTable dt = null;

            DataSet ds = DBUtils.ExecuteDataSet(Context, statement);
            // Only the first result set is returned; any further tables produced by the statement
            // are dropped.
            dt = ds.Tables[0];
            ds = null;
            return dt;
        }
    }
}
