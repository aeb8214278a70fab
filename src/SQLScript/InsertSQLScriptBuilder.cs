/*
 * Builds a data-export SQL script for a table, made of a header comment, a DELETE of the selected
 * rows, and one INSERT per row read back from the database, returned in a dictionary under
 * "SQLScript". Values of XML-typed and Blob columns are not written into the INSERT text; each
 * row's such values are gathered into a separate XML document, keyed by a file name built from the
 * table name and the row's key values. GenInsertSQLScript drives this for any table, filter and
 * field list. CreateMenuScriptByBO does the same for eight console-menu tables, first walking from
 * the given object ids through detail, sub-function, subsystem and top-class ids to build
 * parameterized filters for each table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Util;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.SQLScript
{
    /// <summary>
    /// 生成数据对象的插入脚本服务类
    /// </summary>
    public class InsertSQLScriptBuilder : AppServerObject
    {
        /// <summary>
        /// The context is kept by the base class; GenInsertScript reads Context for the connection
        /// and for Context.DatabaseType when mapping column types.
        /// </summary>
        public InsertSQLScriptBuilder(Context ctx) : base(ctx) { }

        /// <summary>
        /// 生成数据对象的插入脚本，对 XML 类型和 Blob 类型的字段另外生成 xml 文件
        /// </summary>
        /// <param name="dbType">数据库类型</param>
        /// <param name="strTableName">数据库表名</param>
        /// <param name="strFilter">记录集WHERE条件</param>
        /// <param name="strOder">记录集排序条件</param>
        /// <param name="Desc">描述</param>
        /// <param name="strFieldList">选择字段列表</param>
        /// <param name="dctNoOutFields">要忽略的字段列表</param>
        /// <returns>Dictionary<string, string></returns>
        public Dictionary<string, string> GenInsertSQLScript(
            string dbType, 
            string strTableName, 
            string strFilter, 
            string strOder, 
            string Desc, 
            string strFieldList,
            Dictionary<string, string> dctNoOutFields
            )
        {
            // Null or whitespace filter and order become empty so GetDataSql and GenDeleteScript
            // can test Length without a null check; a whitespace-only filter counts as no filter,
            // so the DELETE then covers the whole table.
            strFilter = (string.IsNullOrWhiteSpace(strFilter)) ? "" : strFilter;
            strOder = (string.IsNullOrWhiteSpace(strOder)) ? "" : strOder;

            string strSQL = "";
            StringBuilder sbScript = new StringBuilder();
            // The SELECT and the DELETE share one WHERE clause, so the script clears the same row
            // set it then re-inserts.
            strSQL = GetDataSql(strTableName, strFilter, strOder, strFieldList);

            // Order matters: header first, then the DELETE, then GenInsertScript appends the
            // INSERT statements to the same builder.
            GenHeadScript(Desc, ref sbScript);
            GenDeleteScript(strTableName, strFilter, ref sbScript);

            // The result holds one entry per row that had XML or Blob content, plus the full
            // script under "SQLScript".
            Dictionary<string, string> dctScript = GenInsertScript(dbType, strTableName, strSQL, dctNoOutFields, sbScript);
            return dctScript;
        }

        //生成SQL查询语句
        private static string GetDataSql(string strTableName, string strFilter, string strOder, string strFieldList)
        {
            StringBuilder sb = new StringBuilder();

            // Field list, filter and order are inserted as given, so they must already be valid
            // SQL; e.g. fields "*", table "T_X", filter "FID=1", no order gives "SELECT * FROM T_X
            // WHERE FID=1 ".
            sb.Append("SELECT ").Append(strFieldList).Append(" FROM ");
            sb.Append(strTableName).Append(" ");
            sb.Append((strFilter.Length > 0) ? " WHERE " + strFilter : "").Append(" ");
            sb.Append((strOder.Length > 0) ? "ORDER BY " + strOder : "");

            return sb.ToString();
        }

        //生成脚本头
        private static void GenHeadScript(string Desc, ref StringBuilder sbScript)
        {
            // DateTime.Now.ToString() uses the current culture's format, so the header's timestamp
            // text varies with server settings.
            sbScript.Append("/****** Object:Data   " + Desc + "    Script Date: ");
            sbScript.Append(DateTime.Now.ToString()).Append(" ******/");
            sbScript.Append("\r\n");
        }

        //生成删除脚本部分
        private static void GenDeleteScript(string strTableName, string strFilter, ref StringBuilder sb)
        {
            // Produces e.g. "DELETE T_X WHERE FID=1;" followed by CRLF, with no FROM keyword.
            sb.Append("DELETE ").Append(strTableName);
            sb.Append((strFilter.Length > 0) ? " WHERE " + strFilter : "");
            sb.Append(";\r\n");
        }

        //生成插入脚本部分
        private Dictionary<string, string> GenInsertScript(
            string dbType, 
            string strTableName, 
            string strSQL, 
            Dictionary<string, string> dctNoOutFields,
            StringBuilder sbScript,
            List<SqlParam> paramList = null
            )
        {
            // Collects the per-row XML documents keyed by file name; "SQLScript" is added only
            // after the reader is closed.
            Dictionary<string, string> dctScript = new Dictionary<string, string>();

            // A null ignore list is replaced so ContainsKey can be called; lookups use the
            // caller's dictionary comparer, and a default one compares column names
            // case-sensitively.
            if (dctNoOutFields == null)
            {
                dctNoOutFields = new Dictionary<string, string>();
            }

            //执行查询
            using (IDataReader rs = (paramList == null) ? DBUtils.ExecuteReader(Context, strSQL) : DBUtils.ExecuteReader(Context, strSQL, paramList))
            {
                // The schema table has one row per result column in reader order, giving
                // ColumnName, IsKey, ProviderType and AllowDBNull; it drives both the column list
                // and the INSERT column header. When paramList is set the query above ran with
                // those parameters.
                DataTable sTb = rs.GetSchemaTable();
                List<Column> colList = new List<Column>();
                // i counts every result column, including ignored ones, so Column.Index stays the
                // reader ordinal after ignored columns are left out.
                int i = 0;
                List<string> pkList = new List<string>();
                StringBuilder sbSQL = new StringBuilder();

                sbSQL.Append("INSERT INTO ").Append(strTableName).Append("(");
                foreach (DataRow row in sTb.Rows)
                {
                    string sName = row["ColumnName"].ToString();
                    // Key columns are recorded even if ignored, but only columns kept in colList
                    // are checked against pkList later, so an ignored key column adds nothing to
                    // the XML key or file name.
                    if ((bool)row["IsKey"])
                    {
                        pkList.Add(sName);
                    }
                    if (!dctNoOutFields.ContainsKey(sName))
                    {
                        //数据类型
                        string sType = DBUtils.GetColumnType((int)row["ProviderType"], Context.DatabaseType);
                        // The type name comes from DBUtils.GetColumnType for the current database
                        // type, and GetStr's formatting branches compare against it; IsNull
                        // records whether the column accepts nulls, not whether a value is null.
                        Column col = new Column
                        {
                            Name = sName,
                            Type = sType,
                            Index = i,
                            IsNull = Convert.ToBoolean(row["AllowDBNull"])
                        };
                        colList.Add(col);
                        sbSQL.Append(sName).Append(",");
                    }
                    i++;
                }
                //字段名和SQL
                string strSQLHead = sbSQL.ToString();
                // Drops the trailing comma and closes the list, e.g. "INSERT INTO T_X(FID,FNAME,"
                // becomes "INSERT INTO T_X(FID,FNAME) ".
                strSQL = strSQLHead.Substring(0, strSQLHead.Length - 1) + ") ";
                // Each row appends one INSERT to sbScript and, if any XML or Blob column has
                // content, adds one XML document to dctScript.
                while (rs.Read())
                {
                    sbScript.Append(strSQL);
                    sbSQL = new StringBuilder();
                    sbSQL.Append("VALUES (");
                    //增加key字段字典
                    Dictionary<string, object[]> dictPK = new Dictionary<string, object[]>();
                    //这个是文本字段字典
                    Dictionary<string, string> DictComment = new Dictionary<string, string>();
                    //以2进制存储的字段
                    Dictionary<string, string> DictBlobComment = new Dictionary<string, string>();
                    //string::row字段值字典
                    Dictionary<string, object> dictRow = new Dictionary<string, object>();
                    string rowStr = "";
                    foreach (Column col in colList)
                    {
                        // Key values and their type names are gathered per row for the TablePK
                        // element and for the XML file name.
                        if (pkList.Contains(col.Name))
                        {
                            //添加key字段
                            object objPk = rs.GetValue(col.Index);
                            rowStr += objPk.ToString();
                            dictPK.Add(col.Name, new object[] { col.Type, objPk });
                        }
                        string xmlValue = "";
                        // GetStr returns the SQL literal and sets xmlValue only for non-null
                        // XMLTYPE and Blob values; for all other columns it stays empty.
                        sbSQL.Append(GetStr(dbType, strTableName, col, rs, ref xmlValue)).Append(",");
                        //数据类型是Blob，则添加到二进制列表
                        if (StringUtils.EqualsIgnoreCase(col.Type, "Blob"))
                        {
                            DictBlobComment.Add(col.Name, xmlValue);
                        }
                        else
                        {
                            // Every non-Blob column is added here, but only those with a non-empty
                            // xmlValue (XMLTYPE content) produce an element below; Blob columns
                            // are kept apart so they come after all XmlData elements whatever the
                            // column order.
                            DictComment.Add(col.Name, xmlValue);
                        }
                        dictRow[col.Name.ToUpperInvariant()] = rs.GetValue(col.Index);
                    }
                    //生产xml列字段
                    StringBuilder sb_xml = new StringBuilder();
                    //正常的列添加
                    foreach (KeyValuePair<string, string> c in DictComment)
                    {
                        // Each element repeats the row's complete key set so the stored value can
                        // be matched to its row by primary key.
                        if (!"".Equals(c.Value))
                        {
                            sb_xml.Append("<XmlData TableName =\"");
                            sb_xml.Append(strTableName);
                            sb_xml.Append("\" ColName =\"");
                            sb_xml.Append(c.Key);
                            sb_xml.Append("\" UpgradeCoverage=\"true\" >\n");
                            sb_xml.Append("<TablePK>\n");
                            foreach (KeyValuePair<string, object[]> pk in dictPK)
                            {
                                sb_xml.Append("<Column Name=\"");
                                sb_xml.Append(pk.Key);
                                sb_xml.Append("\" Value = \"");
                                sb_xml.Append(dictPK[pk.Key][1].ToString());
                                sb_xml.Append("\" Type = \"");
                                sb_xml.Append(dictPK[pk.Key][0]);
                                sb_xml.Append("\"/>\n");

                            }
                            sb_xml.Append("</TablePK>\n");
                            sb_xml.Append("<Comment>\n");
                            // The XML text is appended unescaped, so it becomes child elements of
                            // Comment when FormatXML parses the collection.
                            sb_xml.Append(c.Value);
                            sb_xml.Append("</Comment>\n");
                            sb_xml.Append("</XmlData>\n");
                        }
                    }
                    //Blob列添加
                    foreach (KeyValuePair<string, string> c in DictBlobComment)
                    {
                        // Blob values arrive as Base64 text from GetStr; the layout matches
                        // XmlData apart from the tag name.
                        if (!"".Equals(c.Value))
                        {
                            sb_xml.Append("<BlobData TableName =\"");
                            sb_xml.Append(strTableName);
                            sb_xml.Append("\" ColName =\"");
                            sb_xml.Append(c.Key);
                            sb_xml.Append("\" UpgradeCoverage=\"true\" >\n");
                            sb_xml.Append("<TablePK>\n");
                            foreach (KeyValuePair<string, object[]> pk in dictPK)
                            {
                                sb_xml.Append("<Column Name=\"");
                                sb_xml.Append(pk.Key);
                                sb_xml.Append("\" Value = \"");
                                sb_xml.Append(dictPK[pk.Key][1].ToString());
                                sb_xml.Append("\" Type = \"");
                                sb_xml.Append(dictPK[pk.Key][0]);
                                sb_xml.Append("\"/>\n");

                            }
                            sb_xml.Append("</TablePK>\n");
                            sb_xml.Append("<Comment>\n");
                            sb_xml.Append(c.Value);
                            sb_xml.Append("</Comment>\n");
                            sb_xml.Append("</BlobData>\n");
                        }
                    }
                    // The root wrapper is added only when at least one element was written; e.g. a
                    // row with key FID=100 and one XMLTYPE column yields an entry named
                    // "T_X.100.xml".
                    if (sb_xml.Length > 0)
                    {
                        sb_xml.Insert(0, "<XmlDataCollection>\n");
                        sb_xml.AppendLine("</XmlDataCollection>");
                        string strxml = FormatXML(sb_xml.ToString());
                        string nameXml = GetXmlFileName(strTableName, dictPK);
                        // Dictionary.Add throws if two rows produce the same file name, so rows
                        // with XML content need distinct key-value strings.
                        dctScript.Add(nameXml, strxml);
                    }
                    string strSQLInsert = sbSQL.ToString();
                    // Drops the trailing comma, e.g. "VALUES (1,N'abc'," becomes "VALUES
                    // (1,N'abc') ", and the statement ends with a semicolon and CRLF.
                    strSQLInsert = strSQLInsert.Substring(0, strSQLInsert.Length - 1) + ") ";
                    sbScript.Append(strSQLInsert);
                    sbScript.Append(";\r\n");
                }

            }

            dctScript.Add("SQLScript", sbScript.ToString());
            return dctScript;
        }

        /// <summary>
        /// Joins the key values in dictionary order with "_", e.g. FID=5 and FENTRYID=7 give
        /// "T_X.5_7.xml"; with no key columns the joined text is empty and a new sequential GUID
        /// names the file instead.
        /// </summary>
        private string GetXmlFileName(string strTableName, Dictionary<string, object[]> dictPK)
        {
            string fNameXml = string.Empty;
            string temp = string.Empty;
            if (dictPK != null)
            {
                var values = dictPK.Select(pk => dictPK[pk.Key][1].ToString());
                temp = string.Join("_", values);
            }
            fNameXml = string.Format("{0}.{1}.xml", strTableName, string.IsNullOrEmpty(temp) ? SequentialGuid.NewGuid().ToString() : temp);
            return fNameXml;
        }

        /// <summary>
        /// Re-parses the built text and writes it back indented; empty input is returned unchanged,
        /// and text that is not well-formed makes LoadXml throw XmlException, which propagates out
        /// of GenInsertScript.
        /// </summary>
        private string FormatXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }
            StringBuilder str = new StringBuilder();
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities referenced in
            // the text.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            using (System.IO.StringWriter sw = new System.IO.StringWriter(str))
            {
                using (System.Xml.XmlTextWriter tx = new System.Xml.XmlTextWriter(sw))
                {
                    tx.Formatting = System.Xml.Formatting.Indented;
                    doc.WriteTo(tx);
                }
            }
            return str.ToString();
        }


        /// <summary>
        /// Per-column data taken from the schema table: Index is the reader ordinal, Type the
        /// mapped type name, IsNull the column's AllowDBNull flag.
        /// </summary>
        private struct Column
        {
            public string Name { get; set; }

            public string Type { get; set; }

            public int Index { get; set; }

            public bool IsNull { get; set; }
        }

        //取得特定字段的数据，得到生成脚本需要的部分
        private string GetStr(string dbType, string tableName, Column col, IDataReader rs, ref string xmlValue)
        {
            // Returns the SQL literal for one value, e.g. NVARCHAR "O'Neil" gives N'O''Neil' and
            // DATETIME gives {ts'yyyy-MM-dd  HH:mm:ss'}; dbType is not read here.
            bool isNull = rs.GetValue(col.Index) == DBNull.Value;
            if (isNull)
            {
                // A database null becomes unquoted null with no prefix, and xmlValue stays empty
                // so no XML element is made for it.
                return "null";
            }

            StringBuilder sb = new StringBuilder();
            string colName = col.Name;
            string colType = col.Type;

            // For these three table and column pairs no N or {ts' prefix is written; hasQuotes is
            // still applied below, so a character column there is written as plain 'text'.
            if (!(StringUtils.EqualsIgnoreCase(tableName, "T_BOS_FormActionList") && StringUtils.EqualsIgnoreCase(colName, "FParaments")))
            {
                if (!(StringUtils.EqualsIgnoreCase(tableName, "T_BOS_FCEntry") && (StringUtils.EqualsIgnoreCase(colName, "FCondition") || StringUtils.EqualsIgnoreCase(colName, "FSetting"))))
                {
                    if (!(StringUtils.EqualsIgnoreCase(tableName, "T_BOS_FilterCondition") && (StringUtils.EqualsIgnoreCase(colName, "FDataSource_L1") || StringUtils.EqualsIgnoreCase(colName, "FDataSource_L2") || StringUtils.EqualsIgnoreCase(colName, "FDataSource_L3"))))
                    {
                        // Unicode character types get the N prefix; DATETIME and DATE open the
                        // ODBC timestamp escape, closed with '} at the end of the method.
                        if (StringUtils.EqualsIgnoreCase(colType, "NVARCHAR") || StringUtils.EqualsIgnoreCase(colType, "NVARCHAR2") || StringUtils.EqualsIgnoreCase(colType, "VARGRAPHIC") || StringUtils.EqualsIgnoreCase(colType, "NClob"))
                        {
                            sb.Append("N");
                        }
                        else if (StringUtils.EqualsIgnoreCase(colType, "DATETIME") || StringUtils.EqualsIgnoreCase(colType, "DATE"))
                        {
                            sb.Append("{ts'");
                        }
                    }
                }
            }
            // Character types are wrapped in single quotes; date types are not, since the
            // timestamp escape supplies its own quote.
            bool hasQuotes = (StringUtils.EqualsIgnoreCase(colType, "NVARCHAR") || StringUtils.EqualsIgnoreCase(colType, "NVARCHAR2") || StringUtils.EqualsIgnoreCase(colType, "VARGRAPHIC") || StringUtils.EqualsIgnoreCase(colType, "VARCHAR")
                || StringUtils.EqualsIgnoreCase(colType, "VARCHAR2") || StringUtils.EqualsIgnoreCase(colType, "NVARCHAR") || StringUtils.EqualsIgnoreCase(colType, "CHAR") || StringUtils.EqualsIgnoreCase(colType, "CHAR2") || StringUtils.EqualsIgnoreCase(colType, "NClob"));
            if (hasQuotes)
            {
                sb.Append("'");
            }

            // A DECIMAL value equal to zero is written as 0.00; other decimals fall through to the
            // ToString branch below.
            if (StringUtils.EqualsIgnoreCase(colType, "DECIMAL") && rs.GetDecimal(col.Index) == ZERO)
            {
                sb.Append("0.00");
            }
            else if (StringUtils.EqualsIgnoreCase(colType, "XMLTYPE"))
            {
                // The XML text goes to xmlValue for the side document, and the INSERT gets null if
                // the column accepts nulls, otherwise the placeholder '<xml></xml>'.
                object objValue = rs.GetValue(col.Index);
                string strValue = (objValue == null) ? "" : objValue.ToString();
                xmlValue = strValue;
                if (Context.DatabaseType != DatabaseType.MS_SQL_Server && Context.DatabaseType != DatabaseType.DB2)
                {
                    //计算出的xml文本不一定可以直接的转换成插入语句
                    //比如放到oracle里面编码是utf-16，sqlserver是utf-8,在程序中读取出这段的时候，并不会检查编码
                    //那么在oracle里面执行计算出的插入语句的时候，就可能会存入到错误，所以在这里做处理，得知是否能解析成xml如果能够解析出来
                    //那么获取xml启始节点，这样就可以丢掉编码影响的头信息
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    // A null resolver keeps this parse from fetching external DTDs or entities
                    // named in the stored XML.
                    doc.XmlResolver = null;
                    doc.LoadXml(xmlValue);
                    xmlValue = doc.DocumentElement.OuterXml;
                }
                // The choice rests on the column's nullability from the schema, not on the value,
                // which is known to be non-null here.
                if (col.IsNull)
                {
                    sb.Append("null");
                }
                else
                {
                    sb.Append("'<xml></xml>'");
                }
            }
            else
            {
                if (StringUtils.EqualsIgnoreCase(colType, "DATETIME") || StringUtils.EqualsIgnoreCase(colType, "DATE"))
                {
                    //时间按数据实际时分秒输出
                    object objValue = rs.GetValue(col.Index);
                    string strValue;

                    if (objValue != null)
                    {
                        // Two spaces separate date and time, and seconds are kept, e.g. a value at
                        // 9:05:30 gives "... 09:05:30".
                        strValue = Convert.ToDateTime(objValue).ToString("yyyy-MM-dd  HH:mm:ss");
                    }
                    else
                    {
                        strValue = "";
                    }

                    strValue = strValue.Replace("'", "''");
                    if (strValue.Length == 0)
                    { strValue = " "; }
                    sb.Append(strValue);
                }
                else if (StringUtils.EqualsIgnoreCase(colType, "Blob"))
                {
                    object objValue = rs.GetValue(col.Index);

                    // The value is cast to a byte array, so a non-binary value throws
                    // InvalidCastException; the Base64 text becomes the BlobData content while the
                    // INSERT gets null or the placeholder.
                    xmlValue = Convert.ToBase64String((byte[])objValue);
                    if (col.IsNull)
                    {
                        sb.Append("null");
                    }
                    else
                    {
                        sb.Append("'<xml></xml>'");
                    }

                }
                else
                {
                    // Any other type is written by ToString with single quotes doubled, e.g.
                    // VARCHAR "it's" gives 'it''s'.
                    object objValue = rs.GetValue(col.Index);
                    string strValue = (objValue == null) ? "" : objValue.ToString();

                    strValue = strValue.Replace("'", "''");
                    // An empty string is written as one space, so NVARCHAR "" becomes N' '.
                    if (strValue.Length == 0)
                    { strValue = " "; }
                    sb.Append(strValue);
                }
            }
            // Closes the quote opened for character types, or the timestamp escape for date types.
            if (hasQuotes)
            {
                sb.Append("'");
            }
            else if (StringUtils.EqualsIgnoreCase(colType, "DATETIME") || StringUtils.EqualsIgnoreCase(colType, "DATE"))
            {
                sb.Append("'}");
            }

            return sb.ToString();
        }

        //十进制零值
        private decimal ZERO = 0;
        #region 菜单


        /// <summary>
        /// 创建菜单脚本 - BO（按照BO生成脚本，只支持K3主控台）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="objIds">主控台菜单BOID列表</param>
        public Dictionary<string, string> CreateMenuScriptByBO(Context ctx, string[] objIds)
        {
            // Calls the per-table builder for eight tables in fixed order and keeps only each
            // script text, so XML side documents from menu rows are dropped; each call recomputes
            // the id chain, e.g. the T_META_TOPCLASS call runs four lookup queries.
            StringBuilder sb = new StringBuilder();

            Dictionary<string, string> ret = new Dictionary<string, string>();
            sb.AppendLine(InternalCreateMenuScriptByBO(ctx, objIds, "T_META_TOPCLASS")["SQLScript"]);
            sb.AppendLine(InternalCreateMenuScriptByBO(ctx, objIds, "T_META_TOPCLASS_L")["SQLScript"]);
            sb.AppendLine(InternalCreateMenuScriptByBO(ctx, objIds, "T_META_SUBSYSTEM")["SQLScript"]);
            sb.AppendLine(InternalCreateMenuScriptByBO(ctx, objIds, "T_META_SUBSYSTEM_L")["SQLScript"]);

            sb.AppendLine(InternalCreateMenuScriptByBO(ctx, objIds, "T_META_CONSOLESUBFUNC")["SQLScript"]);
            sb.AppendLine(InternalCreateMenuScriptByBO(ctx, objIds, "T_META_CONSOLESUBFUNC_L")["SQLScript"]);
            sb.AppendLine(InternalCreateMenuScriptByBO(ctx, objIds, "T_META_CONSOLEDETAIL")["SQLScript"]);
            sb.AppendLine(InternalCreateMenuScriptByBO(ctx, objIds, "T_META_CONSOLEDETAIL_L")["SQLScript"]);

            // The returned dictionary holds only the combined script under "SQLScript".
            ret.Add("SQLScript", sb.ToString());

            return ret;
        }
        /// <summary>
        /// 根据主控台菜单产生菜单脚本
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="objIds">菜单id列表</param>
        /// <param name="srcTableName">表格名称</param>
        /// <returns></returns>
        private Dictionary<string, string> InternalCreateMenuScriptByBO(Context ctx, string[] objIds, string srcTableName)
        {
            // Maps the table to its level in the menu chain and its key column; each level uses
            // its own parameter prefix (Pa to Pd).
            StringBuilder sbScript = new StringBuilder();

            List<SqlParam> paramList = null;
            List<string> ids = null;
            string dsql = null;
            // A table name outside these cases leaves dsql null, so only the header is returned.
            switch (srcTableName)
            {
                // The base table and its _L table share one id list and filter on the same column.
                case "T_META_TOPCLASS":
                case "T_META_TOPCLASS_L":
                    {
                        // 先求 顶级菜单FID列表
                        ids = GetTopClassIds(ctx, objIds);

                        //创建其子表查询脚本
                        dsql = CreateFilter(ids.ToArray(), "Pa", "FTOPCLASSID", out paramList);
                    }
                    break;
                case "T_META_SUBSYSTEM":
                case "T_META_SUBSYSTEM_L":
                    {
                        ids = GetSubSystemIds(ctx, objIds);

                        //创建其子表查询脚本
                        dsql = CreateFilter(ids.ToArray(), "Pb", "FID", out paramList);
                    }
                    break;
                case "T_META_CONSOLESUBFUNC":
                case "T_META_CONSOLESUBFUNC_L":
                    {
                        ids = GetConsleFuncIds(ctx, objIds);

                        //创建其子表查询脚本
                        dsql = CreateFilter(ids.ToArray(), "Pc", "FSUBFUNCID", out paramList);
                    }
                    break;
                case "T_META_CONSOLEDETAIL":
                case "T_META_CONSOLEDETAIL_L":
                    {
                        ids = GetConsleFuncDetailIds(ctx, objIds);

                        //创建其子表查询脚本
                        dsql = CreateFilter(ids.ToArray(), "Pd", "FDETAILFUNCID", out paramList);
                    }
                    break;
            }
            //脚本头
            GenHeadScript(srcTableName, ref sbScript);

            //创建菜单删除脚本
            if (dsql != null && dsql.Length > 0)
            {
                // Turns the parameterized filter into literal SQL for the DELETE text; the (?!\d)
                // lookahead keeps @Pa1 from matching inside @Pa10, quotes are doubled, and "$" is
                // doubled because Regex.Replace treats it as a substitution marker, e.g. @Pa1 =
                // "A'B" becomes 'A''B'.
                string delScript = dsql;
                foreach (var sqlParam in paramList)
                {
                    string paramName = sqlParam.Name.StartsWith("@") ? sqlParam.Name : "@" + sqlParam.Name;
                    string pattern = Regex.Escape(paramName) + @"(?!\d)";
                    Match m = Regex.Match(delScript, pattern);
                    if (m.Success)
                    {
                        string paramValue = Convert.ToString(sqlParam.Value).Replace("'", "''");
                        delScript = Regex.Replace(delScript, pattern, string.Format("'{0}'", paramValue).Replace("$", "$$"));
                    }

                }
                // Gives e.g. "DELETE FROM T_META_SUBSYSTEM  WHERE (FID='x' OR FID='y')", ended by
                // a line break and no semicolon.
                sbScript.AppendLine(string.Format("DELETE FROM {0} {1}", srcTableName, delScript));
                //创建菜单插入脚本
                string strSQL = string.Format("SELECT * FROM {0} {1}", srcTableName, dsql);

                // The SELECT keeps its parameters, so GenInsertScript runs it through the
                // parameterized reader overload.
                Dictionary<string, string> script = GenInsertScript("", srcTableName, strSQL, null, sbScript, paramList);

                return script;
            }
            // CreateFilter always returns a WHERE clause, so this path is reached only for a table
            // name outside the switch.
            return new Dictionary<string, string>() { { "SQLScript", sbScript.ToString() } };
        }

        private string CreateFilter(string[] ids, string pre, string field, out List<SqlParam> paramList)
        {
            paramList = new List<SqlParam>();
            StringBuilder filter = new StringBuilder();
            pre = string.IsNullOrWhiteSpace(pre) ? "P" : pre;
            for (int i = 0; i < ids.Length; i++)
            {
                if (filter.Length == 0)
                {
                    filter.Append(" WHERE (");
                }
                else
                {
                    filter.Append(" OR ");
                }
                filter.AppendFormat("{0}=@{1}{2}", field, pre, i);
                paramList.Add(new SqlParam("@" + pre + i, DbType.String, ids[i]));
            }
            if (filter.Length > 0)
            {
                filter.Append(")");
            }
            else
            {
                filter.Append(" WHERE 1=2");
            }
            return filter.ToString();
        }
        /// <summary>
        /// Reads one column from every row and keeps distinct values, compared case-insensitively,
        /// in first-seen order.
        /// </summary>
        private List<string> GetIdArrary(Context ctx, List<SqlParam> paramList, string strSQL, string field)
        {
            List<string> ids = new List<string>();
            using (IDataReader rdr = DBUtils.ExecuteReader(ctx, strSQL, paramList))
            {
                while (rdr.Read())
                {
                    string currentId = rdr[field].ToString();
                    if (!ids.Contains(currentId, StringComparer.OrdinalIgnoreCase))
                    {
                        ids.Add(currentId);
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// 获取子表所有菜单FID
        /// </summary>
        /// <param name="objIds"></param>
        /// <param name="srcTableName"></param>
        /// <param name="kfield"></param>
        /// <param name="pre"></param>
        /// <param name="filter"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        private string GetSubTableFilter(string[] objIds, string srcTableName, string kfield, string pre, ref StringBuilder filter, ref List<SqlParam> paramList)
        {
            // Builds "SELECT kfield FROM table WHERE (FOBJECTID=@pre0 ...)" and returns the
            // parameters through paramList; filter is not touched.
            string strSQL = string.Format("SELECT {2} FROM {0} {1}", srcTableName, CreateFilter(objIds, pre, "FOBJECTID", out paramList), kfield);
            return strSQL;
        }

        private List<string> GetConsleFuncDetailIds(Context ctx, string[] objIds)
        {
            List<SqlParam> paramList;
            // First step of the chain: detail function ids of the rows whose FOBJECTID is one of
            // the given object ids.
            string strSQL0 = string.Format("SELECT {2} FROM {0} {1}", "T_META_CONSOLEDETAIL", CreateFilter(objIds, "P", "FOBJECTID", out paramList), "FDETAILFUNCID");
            //  一级菜单列表
            var ids = GetIdArrary(ctx, paramList, strSQL0, "FDETAILFUNCID");
            return ids;
        }

        private List<string> GetConsleFuncIds(Context ctx, string[] objIds)
        {
            List<SqlParam> paramList;

            // Object ids lead to detail ids, which are mapped back through T_META_CONSOLEDETAIL to
            // sub-function ids; an empty detail list returns at once and skips the query.
            var ids = GetConsleFuncDetailIds(ctx, objIds);

            if (ids == null || ids.Count == 0)
            {
                return new List<string>();
            }

            string strSQL0 = string.Format("SELECT {2} FROM {0} {1}", "T_META_CONSOLEDETAIL", CreateFilter(ids.ToArray(), "P", "FDETAILFUNCID", out paramList), "FSUBFUNCID");
            //  一级菜单列表
            ids = GetIdArrary(ctx, paramList, strSQL0, "FSUBFUNCID");
            return ids;
        }
        private List<string> GetSubSystemIds(Context ctx, string[] objIds)
        {
            // Sub-function ids are mapped to subsystem ids through T_META_CONSOLESUBFUNC; an empty
            // list stops the chain here.
            var ids = GetConsleFuncIds(ctx, objIds);
            if (ids == null || ids.Count == 0)
            {
                return new List<string>();
            }

            List<SqlParam> paramList;
            string strSQL = string.Format("SELECT {2} FROM {0} {1}", "T_META_CONSOLESUBFUNC", CreateFilter(ids.ToArray(), "P", "FSUBFUNCID", out paramList), "FSUBSYSTEMID");
            ids = GetIdArrary(ctx, paramList, strSQL, "FSUBSYSTEMID");
            return ids;
        }
        private List<string> GetTopClassIds(Context ctx, string[] objIds)
        {
            // Last step: subsystem ids are mapped to top-class ids through T_META_SUBSYSTEM, so
            // one call runs all four lookup queries.
            var ids = GetSubSystemIds(ctx, objIds);
            if (ids == null || ids.Count == 0)
            {
                return new List<string>();
            }
            List<SqlParam> paramList;
            string strSQL1 = string.Format("SELECT {2} FROM {0} {1}", "T_META_SUBSYSTEM", CreateFilter(ids.ToArray(), "P", "FID", out paramList), "FTOPCLASSID");
            ids = GetIdArrary(ctx, paramList, strSQL1, "FTOPCLASSID");
            return ids;
        }
        #endregion
    }

}
