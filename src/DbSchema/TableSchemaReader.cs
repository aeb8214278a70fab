/*
 * Gets the column metadata of a named table. The name is checked against an identifier pattern,
 * because it is written straight into SQL text. A conditional query then selects one row from the
 * table only if KSQL_USERTABLES lists it, and the reader's schema table is returned.
 */
using System;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.DbSchema
{
    /// <summary>
    /// 表架构阅读器
    /// <remarks>
    /// 提高取数据库KSQL_USERTABLES的方法效率
    /// 
    /// </remarks>
    /// </summary>
    public class TableSchemaReader : Kingdee.BOS.AppServer.AppServerObject
    {
        public TableSchemaReader(Context ctx) : base(ctx)
        {
        }

        /// <summary>
        /// 改用更快的方法获取表结构
        /// </summary>
        public System.Data.DataTable GetTableSchema(string sTableName)
        {
            System.Data.DataTable result = new System.Data.DataTable();
            // A name that fails the check returns an empty DataTable with no columns and runs no
            // query.
            if (!IsSafeTableName(sTableName))
            {
                return result;
            }
            System.Text.StringBuilder oSBSQL= new System.Text.StringBuilder();
            // The name is placed directly in the query text, so the pattern check above must run
            // first.
            oSBSQL.AppendFormat("IF EXISTS(SELECT TOP 1 1 FROM KSQL_USERTABLES WHERE KSQL_TABNAME = '{0}'{1})",sTableName,Environment.NewLine);
            oSBSQL.AppendFormat(" SELECT TOP 1 * FROM {0}{1}",sTableName,Environment.NewLine);
            using (System.Data.IDataReader reader= Kingdee.BOS.App.Data.DBUtils.ExecuteReader(Context, oSBSQL.ToString()))
            {
                result = reader.GetSchemaTable();
            }
            return result;
        }

        private static bool IsSafeTableName(string sTableName)
        {
            // Accepts "T_BD_MATERIAL" but rejects "dbo.T1", "1T" and names with spaces; a null or
            // empty name fails before the regex runs.
            return !string.IsNullOrEmpty(sTableName) && Regex.IsMatch(sTableName, "^[A-Za-z_][A-Za-z0-9_]*$");
        }
    }
}
