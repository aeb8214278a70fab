/*
 * Turns the rows of one table into UPDATE statements for a script. GenUpdateSQLScript builds the
 * SELECT text and a comment header. GenUpdateScript reads the schema to build one template of the
 * form "UPDATE t SET col={n},...", fills its placeholders from each row with GetStr literals, and
 * returns the script under the key SQLScript. GetXmlFileName derives an xml file name from a row's
 * key columns for a fixed set of tables, and FormatXML re-indents XML text.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.App.Core.SQLScript
{
    /// <summary>
    /// 更新语句脚本生成器头,返回一个批量执行的DDL脚本生成器
    /// </summary>
    public class UpdateSQLScriptBuilder : AppServerObject
    {
        /// <summary>
        /// Index is the reader ordinal, and placeholders in the UPDATE template refer to it.
        /// </summary>
        struct Column
        {
            // 字段名称
            public string Name { get; set; }
            //字段数据类型
            public string Type { get; set; }
            // 列(在返回记录集中的)下标
            public int Index { get; set; }
            // 是否允许为空
            public bool IsNull { get; set; }
        }

        /// <summary>
        /// GetStr compares DECIMAL values with this to write zero as 0.00.
        /// </summary>
        private decimal ZERO = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        public UpdateSQLScriptBuilder(Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// 生成更新语句脚本集合
        /// </summary>
        /// <param name="dbType">数据库类型</param>
        /// <param name="strTableName">表名称</param>
        /// <param name="strFilter">过滤条件</param>
        /// <param name="strOder">排序</param>
        /// <param name="Desc">表描述</param>
        /// <param name="strFieldList">字段列表</param>
        /// <param name="dctNoOutFields">不需要输出的字段</param>
        public Dictionary<string, string> GenUpdateSQLScript(string dbType, string strTableName, string strFilter,
            string strOder, string Desc, string strFieldList,
            Dictionary<string, string> dctNoOutFields)
        {
            //生成 Select脚本
            string strSQL = GetDataSql(strTableName, strFilter, strOder, strFieldList);

            // 返回的DDL集合
            Dictionary<string, string> dctResult;
            // 当前DDL
            StringBuilder sbScript = new StringBuilder();
            // 生成DDL头
            GenHeadScript(Desc, ref sbScript);

            dctResult = new Dictionary<string, string>();
            return dctResult;
        }

        /// <summary>
        /// 生成查询数据的SQL
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strFilter"></param>
        /// <param name="strOder"></param>
        /// <param name="strFieldList"></param>
        /// <returns></returns>
        private static string GetDataSql(string strTableName, string strFilter, string strOder, string strFieldList)
        {
            // Example with an order: ("T", "", "FID", "FID,FNAME") gives "SELECT FID,FNAME FROM T
            // ORDER BY FID". A null filter or order throws on Length.
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ").Append(strFieldList).Append(" FROM ");
            sbSql.Append(strTableName).Append(" ");
            sbSql.Append((strFilter.Length > 0) ? " WHERE " + strFilter : "").Append(" ");
            sbSql.Append(strOder.Length > 0 ? "ORDER BY " + strOder : "");

            return sbSql.ToString();
        }

        /// <summary>
        /// 生成内核元数据头信息
        /// </summary>
        /// <param name="Desc"></param>
        /// <param name="sbScript"></param>
        private static void GenHeadScript(string Desc, ref StringBuilder sbScript)
        {
            // The header embeds Desc and the server's local time in the current culture's default
            // format.
            sbScript.Append("/****** Object:Data   " + Desc + "    Script Date: ");
            sbScript.Append(DateTime.Now.ToString()).Append(" ******/");
            sbScript.Append("\r\n");
        }

        /// <summary>
        /// 生成SQL Update脚本
        /// </summary>
        /// <param name="dbType">数据库类型</param>
        /// <param name="strTableName">表名</param>
        /// <param name="strSQL">Select脚本</param>
        /// <param name="dctNoOutFields">存储不需要输出的字段</param>
        /// <param name="sbScript">返回DDL</param>
        /// <returns>DDLDictironary</returns>
        private Dictionary<string, string> GenUpdateScript(string dbType, string strTableName, string strSQL,
            Dictionary<string, string> dctNoOutFields,
            StringBuilder sbScript)
        {
            Dictionary<string, string> dctResult = new Dictionary<string, string>();
            // A null exclusion map is treated as excluding nothing.
            if (dctNoOutFields == null)
            {
                dctNoOutFields = new Dictionary<string, string>();
            }
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, strSQL))
            {
                // 获取列数知识
                DataTable dt = reader.GetSchemaTable();
                List<Column> columns = new List<Column>();
                int index = 0;
                StringBuilder sbOutFields = new StringBuilder();
                // 生成UpdateSql
                sbOutFields.Append("UPDATE   ").Append(strTableName).Append(" SET ");

                foreach (DataRow row in dt.Rows)
                {
                    string columName = row["ColumnName"].ToString();
                    // The test uses the map's own key comparer, so whether the column-name match
                    // is case-sensitive depends on how the caller built the dictionary.
                    if (!dctNoOutFields.ContainsKey(columName))
                    {
                        // Every database type goes through DBUtils.GetColumnType here.
                        string dataType = DBUtils.GetColumnType((int)row["ProviderType"], this.Context.DatabaseType);
                        Column column = new Column()
                        {
                            Name = columName,
                            Type = dataType,
                            Index = index,
                            IsNull = (bool)row["AllowDBNull"]
                        };
                        columns.Add(column);
                        // 构建更新字段
                        sbOutFields.Append(columName);
                        sbOutFields.Append("=");
                        // The placeholder number is the reader ordinal, not the position among
                        // output columns. For example, with FID, FPKG and FNAME where FPKG is
                        // excluded, the template is "UPDATE   T SET FID={0},FNAME={2},".
                        sbOutFields.Append("{" + index.ToString().Trim() + "},");
                    }
                    // Increments even for excluded columns so ordinals stay aligned with the
                    // reader.
                    index++;
                }

                string tmpHead = sbOutFields.ToString();
                // 去掉语尾 ，
                strSQL = tmpHead.Substring(0, tmpHead.Length - 1);

                while (reader.Read())
                {
                    // Each row repeats the UPDATE header with its {n} placeholders filled from the
                    // row's values, indexed by reader ordinal.
                    string[] values = new string[reader.FieldCount];
                    foreach (Column col in columns)
                    {
                        string xmlValue = "";
                        // Excluded ordinals stay null in values; the template never refers to
                        // them.
                        values[col.Index] = this.GetStr(dbType, strTableName, col, reader, ref xmlValue);
                    }
                    // string.Format reads braces only in the template, so braces inside the cell
                    // literals are copied as they are.
                    sbScript.Append(string.Format(strSQL, values));
                    sbScript.Append(";\r\n");
                }
                // 释放记录集
            }

            // The whole script, header included, is stored under the single key SQLScript.
            dctResult.Add("SQLScript", sbScript.ToString());
            return dctResult;
        }
        // 获取字段值
        private string GetStr(string dbType, string tableName, Column col, IDataReader rs, ref string xmlValue)
        {
            // DBNull becomes an unquoted null.
            if (rs.GetValue(col.Index) == DBNull.Value)
            {
                return "null";
            }
            StringBuilder sb = new StringBuilder();
            string colType = col.Type;
            // Unlike the metadata exporter, NClob also gets the N prefix and quotes, and no table
            // or column is exempted.
            if (colType.EqualsIgnoreCase("NVARCHAR")
                || colType.EqualsIgnoreCase("NVARCHAR2")
                || colType.EqualsIgnoreCase("VARGRAPHIC")
                || colType.EqualsIgnoreCase("NClob"))
            {
                sb.Append("N");
            }
            else if (colType.EqualsIgnoreCase("DATETIME")
                || colType.EqualsIgnoreCase("DATE"))
            {
                sb.Append("{ts'");
            }
            if (colType.EqualsIgnoreCase("NVARCHAR")
                || colType.EqualsIgnoreCase("NVARCHAR2")
                || colType.EqualsIgnoreCase("VARGRAPHIC")
                || colType.EqualsIgnoreCase("VARCHAR")
                || colType.EqualsIgnoreCase("VARCHAR2")
                || colType.EqualsIgnoreCase("NVARCHAR")
                || colType.EqualsIgnoreCase("CHAR")
                || colType.EqualsIgnoreCase("CHAR2")
                || colType.EqualsIgnoreCase("NClob"))
            {
                sb.Append("'");
            }



            // GetDecimal compares numerically, so any zero value is written as 0.00.
            if (colType.EqualsIgnoreCase("DECIMAL") && rs.GetDecimal(col.Index) == ZERO)
            {
                //如果是小数并且小数为0，则增加两个0，为了保证标准版的sql小数点后有两位
                sb.Append("0.00");
            }
            else if (colType.EqualsIgnoreCase("XMLTYPE"))
            {
                object utilValue = rs.GetValue(col.Index);
                xmlValue = utilValue == null ? "" : utilValue.ToString();
                // Outside SqlServer and Kdbase only the root element's OuterXml is kept. The
                // literal itself stays a null or '<xml></xml>' placeholder, as chosen by IsNull.
                if (base.Context.DatabaseType != DatabaseType.SqlServer && base.Context.DatabaseType != DatabaseType.Kdbase)
                {
                    // 特殊处理：删除xml头
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(xmlValue);
                    xmlValue = doc.DocumentElement.OuterXml;
                }
                if (col.IsNull)
                {
                    // 可以为空
                    sb.Append("null");
                }
                else
                {
                    // 不可以为空
                    sb.Append("'<xml></xml>'");
                }

            }
            else
            {
                //---------------- YYYY-MM-DD  时间格式  yyyy-MM-dd  HH:mm:ss  -----------------------------------------
                if (colType.EqualsIgnoreCase("DATETIME") || colType.EqualsIgnoreCase("DATE"))
                {
                    // 日期类型获取时需要格式化否则oracle会和环境默认配置有关。
                    object utilValue = rs.GetValue(col.Index);
                    string str;
                    if (utilValue != null)
                    {
                        // The fixed pattern yyyy-MM-dd  HH:mm:ss, with two spaces, keeps the
                        // literal independent of server culture. Convert.ToDateTime throws if the
                        // value cannot be converted.
                        str = Convert.ToDateTime(utilValue).ToString("yyyy-MM-dd  HH:mm:ss");
                    }
                    else
                    {
                        str = "";
                    }
                    str = str.Replace("'", "''");
                    if (str.Length == 0)
                    {
                        str = " ";
                    }
                    sb.Append(str);
                }
                else
                {
                    object cellValue = rs.GetValue(col.Index);
                    string str = cellValue == null ? "" : cellValue.ToString();
                    // Single quotes are doubled, and an empty value becomes one space so the
                    // quoted literal is never empty.
                    str = str.Replace("'", "''");
                    if (str.Length == 0)
                    {
                        str = " ";
                    }
                    sb.Append(str);
                }
            }
            if (colType.EqualsIgnoreCase("NVARCHAR")
                || colType.EqualsIgnoreCase("NVARCHAR2")
                || colType.EqualsIgnoreCase("VARGRAPHIC")
                || colType.EqualsIgnoreCase("VARCHAR")
                || colType.EqualsIgnoreCase("VARCHAR2")
                || colType.EqualsIgnoreCase("NVARCHAR")
                || colType.EqualsIgnoreCase("CHAR")
                || colType.EqualsIgnoreCase("CHAR2")
                || colType.EqualsIgnoreCase("NClob"))
            {
                sb.Append("'");
            }
            else if (colType.EqualsIgnoreCase("DATETIME") || colType.EqualsIgnoreCase("DATE"))
            {
                sb.Append("'}");
            }
            return sb.ToString();
        }



        /// <summary>
        /// Picks the key column by table name, compared case-insensitively. Localized _l tables add
        /// the locale, so FENTRYID 100 with FLOCALEID 2052 gives 100.2052.xml. An unlisted table
        /// throws an exception naming it, and a missing key column throws KeyNotFoundException.
        /// </summary>
        private string GetXmlFileName(string strTableName, Dictionary<string, object> dctNotXmlColValue)
        {
            string xmFileName = string.Empty;
            if (strTableName.Equals("t_mdl_elementlibentry", StringComparison.OrdinalIgnoreCase))
            {
                xmFileName = string.Format("{0}.xml", dctNotXmlColValue["FENTRYID"].ToString());
            }
            else if (strTableName.Equals("t_mdl_elementlibentry_l", StringComparison.OrdinalIgnoreCase))
            {
                xmFileName = string.Format("{0}.{1}.xml", dctNotXmlColValue["FENTRYID"].ToString(), dctNotXmlColValue["FLOCALEID"].ToString());
            }
            else if (strTableName.Equals("T_MDL_FORMMENUTPL", StringComparison.OrdinalIgnoreCase))
            {
                xmFileName = string.Format("{0}.xml", dctNotXmlColValue["FID"].ToString());
            }
            else if (strTableName.Equals("T_MDL_FORMMENUTPL_L", StringComparison.OrdinalIgnoreCase))
            {
                xmFileName = string.Format("{0}.{1}.xml", dctNotXmlColValue["FID"].ToString(), dctNotXmlColValue["FLOCALEID"].ToString());
            }
            else if (strTableName.Equals("T_BAS_SYSPARAMETER", StringComparison.OrdinalIgnoreCase))     // K3系统参数
            {
                xmFileName = string.Format("{0}.xml", dctNotXmlColValue["FID"].ToString());
            }
            else if (strTableName.Equals("T_BAS_UserPARAMETER", StringComparison.OrdinalIgnoreCase))   // K3用户参数
            {
                xmFileName = string.Format("{0}.xml", dctNotXmlColValue["FID"].ToString());
            }
            else if (strTableName.Equals("T_BAS_FILTERSCHEME", StringComparison.OrdinalIgnoreCase))     // K3过滤方案
            {
                xmFileName = string.Format("{0}.xml", dctNotXmlColValue["FSCHEMEID"].ToString());
            }
            //工作流配置
            else if (strTableName.Equals("t_WF_ProcDef", StringComparison.OrdinalIgnoreCase))
            {
                xmFileName = string.Format("{0}.xml", dctNotXmlColValue["FPROCDEFID"].ToString());
            }
            else if (strTableName.Equals("t_WF_DefVersion", StringComparison.OrdinalIgnoreCase))
            {
                xmFileName = string.Format("{0}.xml", dctNotXmlColValue["FVERSIONID"].ToString());
            }
            else
            {
                throw new Exception(string.Format("table:{0}", strTableName));
            }
            return xmFileName;
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise the XML is parsed, with external
        /// resolution off, and rewritten indented, so a parse error propagates to the caller.
        /// </summary>
        private string FormatXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }
            StringBuilder sb = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            using (System.IO.StringWriter sw = new System.IO.StringWriter(sb))
            {
                using (XmlTextWriter tx = new XmlTextWriter(sw))
                {
                    tx.Formatting = Formatting.Indented;
                    doc.WriteTo(tx);
                }
            }
            return sb.ToString();
        }
    }
}
