/*
 * Builds an XML snapshot of one business object's metadata rows, one entry per language.
 * GetBusinessObjectMetaData asks GetMetaDataScript for the untranslated rows of T_META_OBJECTTYPE,
 * then for each locale's rows of T_META_OBJECTTYPE_L. It wraps each result in a MetaData element
 * and re-indents it with FormatXML. GetMetaDataScript reads the rows with SELECT *, maps provider
 * type codes to type names by database type, and writes key columns into TablePK, plain values
 * into SQLData and XML-typed values into XmlData blocks. It then appends the output of every
 * IPreInsertDataService class found in this assembly. GetStr is used there only to detect
 * XML-typed values through its ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertDataInXML;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.SQLScript
{
    /// <summary>
    /// Apart from the ZERO constant field, the class keeps no state between calls; every query runs
    /// against the Context supplied to the base class.
    /// </summary>
    public class MetaDataManager : AppServerObject
    {
        /// <summary>
        /// Serves both as the result key of the untranslated version and as the marker that tells
        /// the language loop to read the base table instead of the localized one.
        /// </summary>
        private const string METADATA = "metaData";

        /// <summary>
        /// GetStr compares DECIMAL cell values against this so that a zero value is written as
        /// 0.00.
        /// </summary>
        private decimal ZERO = 0;

        public MetaDataManager(Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// 获取业务对象信息
        /// </summary>
        /// <param name="strFormId">业务对象标识</param>
        /// <param name="localeIDs">语言集合</param>
        /// <returns>返回版本内容</returns>
        public Dictionary<string, string> GetBusinessObjectMetaData(string strFormId, params int[] localeIDs)
        {
            // 返回的版本字典
            Dictionary<string, string> result = new Dictionary<string, string>();

            // 元数据语言版本语言标识
            List<string> metaLangs = new List<string>();
            // The marker goes first, so the untranslated version is always built before any
            // language version.
            metaLangs.Add(METADATA);
            // A null or empty array means only 2052. For example, localeIDs {1033, 3076} yields
            // the keys metaData, metaData1033 and metaData3076.
            if (localeIDs == null || localeIDs.Length == 0)
            {
                // 没有指定语言时：默认取2052
                metaLangs.Add("2052");
            }
            else
            {
                // 指定语言，直接用指定的
                metaLangs.AddRange(localeIDs.Select((localeID => localeID.ToString())));
            }

            // 过滤条件中使用的业务对象标识
            string strFilterFormId = strFormId == null ? null : strFormId.Replace("'", "''");

            // The dictionary is filled through its indexer, so a locale ID passed twice is rebuilt
            // and overwrites its own key instead of throwing.
            foreach (var metaLang in metaLangs)
            {
                string strKey;
                string strTableName;
                string strFilter;
                if (metaLang == METADATA)
                {
                    // 0 未翻译版本的业务对象
                    strKey = metaLang;
                    strTableName = "T_META_OBJECTTYPE";
                    // The filter uses the copy with doubled single quotes. A null form id formats
                    // as an empty string, giving FID = ''.
                    strFilter = string.Format("FID = '{0}'", strFilterFormId);
                }
                else
                {
                    // 多语言版本
                    strKey = string.Format("{0}{1}", "metaData", metaLang);
                    strTableName = "T_META_OBJECTTYPE_L";
                    // The locale comes from an int's ToString, so it is embedded unquoted as a
                    // number.
                    strFilter = string.Format("FID = '{0}' AND FLocaleId = {1}", strFilterFormId, metaLang);
                }

                StringBuilder sb = new StringBuilder();
                // The attributes record the form id and the table the rows were read from. They
                // let each language entry name its source.
                sb.AppendFormat("<MetaData businessObjectId = \"{0}\" TableName = \"{1}\">", strFormId,
                    strTableName);
                sb.AppendLine();
                sb.Append(this.GetMetaDataScript(strFormId, strTableName, strFilter, metaLang));
                sb.AppendLine("</MetaData>");
                try
                {
                    // FormatXML parses the whole assembled text, so malformed content from any
                    // section surfaces here as an exception.
                    result[strKey] = this.FormatXML(sb.ToString());
                }
                catch (Exception ex)
                {
                    // The raw unformatted XML is logged before the bare throw rethrows with the
                    // original stack.
                    Logger.Error("BOSIDE", "Error XML:" + sb, ex);
                    throw;
                }
            }
            return result;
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
            // An empty filter or order drops its clause; a null one throws on Length. Example:
            // ("T", "FID='a'", "", "*") gives "SELECT * FROM T  WHERE FID='a' ".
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
        /// <param name="sbScript"></param>
        private static void GenHeadScript(ref StringBuilder sbScript)
        {
            // Uses the server's local time in the current culture's default format.
            sbScript.AppendFormat("/* Date: {0} */", DateTime.Now);
            sbScript.AppendLine();
        }

        /// <summary>
        /// 生成删除脚本
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strFilter"></param>
        /// <param name="sbScript"></param>
        private static void GenDeleteScript(string strTableName, string strFilter, ref StringBuilder sbScript)
        {
            //生成DELETE 脚本
            sbScript.Append("DELETE ").Append(strTableName);
            // With an empty filter the statement has no WHERE, so it targets every row of the
            // table.
            sbScript.Append((strFilter.Length > 0) ? " WHERE " + strFilter : "");
            sbScript.Append(";\r\n");
        }

        public string GetBusinessDataXMLScript(string type, object para)
        {
            // The service is looked up by the type string. When none is found, an empty string is
            // returned rather than an exception.
            var service = PreInsertDataDcxmlBinderInXML.GetPIXServiceInstance(type);
            if (service != null)
            {
                return service.Generate(this.Context, para);
            }
            return "";
        }

        private string GetMetaDataScript(string strFormId, string strTableName, string strFilter, string strMetaLang)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbPk = new StringBuilder();
            StringBuilder sbData = new StringBuilder();
            StringBuilder sbxmlDataValue = new StringBuilder();
            // SELECT * with no ORDER BY means schema rows and reader ordinals follow the table's
            // column order.
            string strSQL = GetDataSql(strTableName, strFilter, "", "*");
            DataTable tableSchema;
            List<Column> columns = new List<Column>();
            // Incremented for every schema row, so Column.Index always equals the reader ordinal
            // used by GetValue.
            int index = 0;

            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, strSQL))
            {
                tableSchema = reader.GetSchemaTable();
                // 主键列
                List<string> primaryKeys = new List<string>();
                foreach (DataRow row in tableSchema.Rows)
                {
                    string columName = row["ColumnName"].ToString();
                    if ((bool)row["IsKey"])
                    {
                        primaryKeys.Add(columName);
                    }
                    string dataType = string.Empty;

                    // SqlServer and Kdbase share the SqlServer code table, PostgreSQL goes through
                    // DBUtils, and every other database falls through to the Oracle table. An
                    // unmatched code gives an empty type name, which GetStr treats as an unquoted
                    // plain value.
                    if (base.Context.DatabaseType == Kingdee.BOS.DatabaseType.SqlServer)
                    {
                        dataType = GetSqlServerColumnType((int)row["ProviderType"]);
                    }
                    else if (base.Context.DatabaseType == DatabaseType.Kdbase)
                    {
                        dataType = GetSqlServerColumnType((int)row["ProviderType"]);
                    }
                    else if (base.Context.DatabaseType == DatabaseType.PostgreSQL)
                    {
                        // The reader's ProviderType is the platform's integer type code here too,
                        // named as the other script builders name it.
                        dataType = DBUtils.GetColumnType((int)row["ProviderType"], base.Context.DatabaseType);
                    }
                    else
                    {
                        dataType = GetOracleColumnType((int)row["ProviderType"]);
                    }

                    Column column = new Column()
                    {
                        Name = columName,
                        Type = dataType,
                        Index = index,
                        IsNull = (bool)row["AllowDBNull"]
                    };

                    columns.Add(column);

                    index++;
                }

                // These containers are opened once, so columns from every row are appended inside
                // them one after another with no per-row wrapper.
                sbPk.AppendLine("<TablePK>");
                sbData.AppendLine("<SQLData>");
                sbData.AppendLine("<Comment>");

                while (reader.Read())
                {
                    Dictionary<string, string> xmlDatas = new Dictionary<string, string>();
                    foreach (Column col in columns)
                    {
                        // FPackageId is left out of all three outputs: key, data and XmlData.
                        if (col.Name.EqualsIgnoreCase("FPackageId"))
                        {
                            continue;
                        }
                        // A primary key value goes into the attribute escaped for XML.
                        object columnValue = reader.GetValue(col.Index);

                        if (primaryKeys.Contains(col.Name))
                        {
                            // A DBNull key value prints as an empty string, because
                            // DBNull.ToString returns String.Empty.
                            sbPk.AppendFormat("<Column Name= \"{0}\" Value = \"{1}\" Type = \"{2}\"/>", col.Name.ToUpperInvariant(), HandleXmlSpecialChar(columnValue.ToString()), col.Type);
                        }

                        string xmlValue = string.Empty;
                        // The SQL literal GetStr returns is discarded here. The call matters only
                        // because it sets xmlValue for non-null XMLTYPE cells. A null XML cell
                        // returns early, leaves xmlValue empty and falls through to an empty
                        // SQLData element.
                        GetStr(strTableName, col, reader, ref xmlValue);

                        // 需要生成在XML文件中的数据
                        if (!string.IsNullOrEmpty(xmlValue))
                        {
                            // Dictionary.Add would throw if two columns in the row shared a name.
                            xmlDatas.Add(col.Name, xmlValue);
                            continue;
                        }

                        // The element name is the upper-cased column name, so fname is written as
                        // <FNAME>.
                        sbData.AppendFormat("<{0}>", col.Name.ToUpperInvariant());
                        // FNAME and the other values are escaped for XML before they are written.
                        if (col.Name.ToUpperInvariant() == "FNAME")
                        {
                            string strValResult = columnValue.ToString();
                            strValResult = HandleXmlSpecialChar(strValResult);
                            sbData.Append(strValResult);
                        }
                        else
                        {
                            sbData.Append(HandleXmlSpecialChar(columnValue.ToString()));
                        }
                        sbData.AppendFormat("</{0}>", col.Name.ToUpperInvariant());
                    }

                    // 缓存XML数据
                    StringBuilder sbXmlData = new StringBuilder();
                    // sbXmlData is created once per row and cleared after each block is copied
                    // out below.
                    foreach (var xmlData in xmlDatas)
                    {
                        // This check only ever matches during the 2052 language pass, never the
                        // untranslated metaData pass, because strMetaLang is then "metaData".
                        if (xmlData.Key.EqualsIgnoreCase("FKERNELXMLLANG")
                            && strMetaLang == "2052"
                            && KDConfiguration.Current.IsDisabledExport2052Xml)
                        {
                            // 特殊处理：
                            //需求
                            //1. 升级包的元数据(xml文件)是否要保留繁体
                            //答：不需要保留繁体，需要跟原来内核业务对象的生成逻辑一致
                            continue;
                        }
                        sbXmlData.AppendFormat("<XmlData ColName = \"{0}\">", xmlData.Key);
                        sbXmlData.AppendLine();
                        sbXmlData.AppendLine("<Comment>");
                        sbXmlData.AppendLine(xmlData.Value);
                        sbXmlData.AppendLine("</Comment>");
                        sbXmlData.AppendLine("</XmlData>");

                        // AppendLine adds one more line break after each block, which FormatXML
                        // later normalizes.
                        sbxmlDataValue.AppendLine(sbXmlData.ToString());
                        // Cleared so the next column's block does not repeat the previous one.
                        sbXmlData.Clear();
                    }
                }

                sbPk.AppendLine("</TablePK>");
                sbData.AppendLine("</Comment>");
                sbData.AppendLine("</SQLData>");
            }

            StringBuilder sbPreInsertData = new StringBuilder();
            // The begin and end markers are written whether or not any pre-insert data is
            // generated.
            sbPreInsertData.AppendLine(PreInsertDataConst.PreInsertData_B);

            MetaDataService service = new MetaDataService();
            // If loading fails to yield a FormMetadata, the pre-insert section holds only the two
            // markers.
            FormMetadata formMeta = service.Load(this.Context, strFormId, false) as FormMetadata;
            if (formMeta != null)
            {
                IEnumerable<Type> serviceTypes = this.GetPreInsertDataTypes();
                int loaclId = 0;
                foreach (Type type in serviceTypes)
                {
                    // TryParse of "metaData" fails and sets loaclId to 0, so the untranslated pass
                    // asks services for locale 0; "2052" parses to 2052.
                    int.TryParse(strMetaLang, out loaclId);
                    // Activator needs a public parameterless constructor; a service type without
                    // one throws here and aborts the whole export.
                    IPreInsertDataService preInsertService = (IPreInsertDataService)Activator.CreateInstance(type);
                    
                    // A null result is skipped; each returned item is serialized to one line.
                    var preInserDatas = preInsertService.Generate(this.Context, formMeta, loaclId);
                    if (preInserDatas != null)
                    {
                        foreach (IPreInsertData data in preInserDatas)
                        {
                            sbPreInsertData.AppendLine(data.SerializeToString());
                        }
                    }
                }
            }

            sbPreInsertData.AppendLine(PreInsertDataConst.PreInsertData_E);

            // The final order is TablePK, SQLData, the XmlData blocks, then the pre-insert
            // section.
            sb.Append(sbPk.ToString());
            sb.Append(sbData.ToString());
            sb.Append(sbxmlDataValue.ToString());

            if (sbPreInsertData.Length > 0)
            {
                sb.Append(sbPreInsertData.ToString());
            }
            return sb.ToString();
        }

        private IEnumerable<Type> GetPreInsertDataTypes()
        {
            // Only the assembly that defines the runtime type of this object is scanned, and only
            // its exported types.
            Assembly assembly = this.GetType().Assembly;
            List<Type> types = new List<Type>();
            Type[] exportTypes = assembly.GetExportedTypes();
            foreach (Type type in exportTypes)
            {
                // AbstractInsertDataService is excluded by simple name, and any type implementing
                // INotDoPreInsertData is excluded as well.
                if (type.IsClass && type.IsPublic
                    && typeof(IPreInsertDataService).IsAssignableFrom(type)
                    && type.Name != typeof(AbstractInsertDataService).Name
                    && !typeof(INotDoPreInsertData).IsAssignableFrom(type))
                {
                    types.Add(type);
                }
            }
            // Sorting by full name gives a stable service order, so repeated exports append
            // pre-insert data in the same sequence.
            return types.OrderBy(o => o.FullName);
        }

        /// <summary>
        /// Index is the reader ordinal; IsNull comes from AllowDBNull and decides the XML
        /// placeholder literal in GetStr.
        /// </summary>
        private struct Column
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
        /// Maps the reader's integer provider type to an Oracle type name; any code not listed
        /// returns an empty string.
        /// </summary>
        private string GetOracleColumnType(int providerType)
        {
            // http://msdn.microsoft.com/zh-cn/library/system.data.oracleclient.oracletype(v=vs.80).aspx
            switch (providerType)
            {
                case 101: // BFile
                    return "BFile";
                case 102: // Blob
                    return "Blob";
                case 103:
                    return "Byte";
                case 104: // Char
                    return "Char";
                case 105: // Clob
                    return "Clob";
                case 106: // DateTime(TimeStamp?)
                    return "DateTime";
                case 107: // Decimal
                    return "Decimal";
                case 108: // Double
                    return "Double";
                case 109: // Long
                    return "Long";
                case 110: // LongRaw
                    return "LongRaw";
                case 111: // Int16
                    return "Int16";
                case 112: // Int32
                    return "Int32";
                case 113: // inL64
                    return "Int64";
                case 114: // IntervalDS
                    return "IntervalDS";
                case 115: // IntervalYM
                    return "IntervalYM";
                case 116: // NClob
                    return "NClob";
                case 117: // NChar
                    return "NChar";
                case 119: // NVarchar2
                    return "NVarchar2";
                case 120: // Raw
                    return "Raw";
                case 121: // RefCursor
                    return "RefCursor";
                case 122: // Single
                    return "Single";
                case 123: // TimeStamp
                    return "TimeStamp";
                case 124: // TimeStampLTZ
                    return "TimeStampLTZ";
                case 125: // TimeStampTZ
                    return "TimeStampTZ";
                case 126: // Varchar2
                    return "Varchar2";
                case 127: // XmlType
                    return "XmlType";
                case 128: // Array
                    return "Array";
                case 129: // Object
                    return "Object";
                case 130: // Ref
                    return "Ref";
                case 132: // BinaryDouble
                    return "BinaryDouble";
                case 133: // BinaryFloat
                    return "BinaryFloat";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps the SqlDbType integer to the Oracle-style names GetStr checks. For example, 12
        /// gives NVARCHAR2, which earns an N prefix and quotes. Bit and Char both give CHAR2, and
        /// codes not listed give an empty string.
        /// </summary>
        private string GetSqlServerColumnType(int providerType)
        {
            //http://msdn.microsoft.com/zh-cn/library/system.data.sqldbtype.aspx
            switch (providerType)
            {
                case 0: // BigInt
                    return "NUMBER(19)";
                case 2: // Bit Boolean
                    return "CHAR2";
                case 3: // Char
                    return "CHAR2";
                case 4:   //// DateTime
                    return "DATE";
                case 5:   //// Decimal
                    return "DECIMAL";
                case 6:   //// Float
                    return "DOUBLE";
                case 7:   //// Image
                    return "BLOB";
                case 8:   //// Int
                    return "NUMBER(10)";
                case 9:   //// Money
                    return "DECIMAL";
                case 10:  // NChar
                    return "NCHAR2";
                case 11:  // NText
                    return "NCLOB";
                case 12:  // NVarChar
                    return "NVARCHAR2";
                case 13:  // Real
                    return "SINGLE";
                case 14: // UniqueIdentifier
                    return "Guid";
                case 15: // SmallDateTime
                    return "DATE";
                case 16:
                    return "NUMBER(10)"; // SmallInt
                case 20:
                    return "BYTE";
                case 22:
                    return "VARCHAR2";
                case 25:
                    return "XMLTYPE";
                default:
                    return string.Empty;
            }
        }

        // PostgreSQLOracle
        // https://www.postgresql.org/docs/8.3/datatype.html
        // Table 8-1. Data Types: int4，int8，bool，bytea，date/time，float8，numeric/decimal，money，char，varchar/text
        private string GetPostgreSQLColumnType(string providerType)
        {
            // A switch on string is an exact, case-sensitive match, so a type name must be spelled
            // and cased as listed or it returns an empty string.
            switch (providerType)
            {
                case "int4":
                    return "NUMBER(10)";
                case "int8":
                    return "NUMBER(19)";
                case "bool":
                case "bit":
                    return "CHAR2";
                case "bytea":
                    return "BLOB";
                case "date":
                case "time":
                case "timetz":
                case "timestamp":
                case "timestamptz":
                    return "DATE";
                case "float8":
                    return "DOUBLE";
                case "numric":
                    return "DECIMAL";
                case "Money":
                    return "DECIMAL";
                case "char":
                    return "CHAR2";
                case "int2":
                    return "NUMBER(10)";
                case "text":
                    return "NCLOB";
                case "varchar":
                    return "VARCHAR2";
                case "xml":
                    return "XMLTYPE";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds a SQL literal for one cell from its mapped type. For example, NVARCHAR2 O'Brien
        /// gives N'O''Brien', a zero DECIMAL gives 0.00 and a DATE gives {ts'...'}. For XMLTYPE it
        /// also hands the raw XML back through xmlValue.
        /// </summary>
        private string GetStr(string tableName, Column col, IDataReader rs, ref string xmlValue)
        {
            // DBNull returns an unquoted null and leaves xmlValue unchanged.
            if (rs.GetValue(col.Index) == DBNull.Value)
            {
                return "null";
            }

            StringBuilder sqlLiteral = new StringBuilder();
            string name = col.Name;
            string type = col.Type;

            //对特殊的字段不加N
            if (!tableName.EqualsIgnoreCase("T_BOS_FormActionList") || !name.EqualsIgnoreCase("FParaments"))
            {
                if (!tableName.EqualsIgnoreCase("T_BOS_FCEntry") || (!name.EqualsIgnoreCase("FCondition") && !name.EqualsIgnoreCase("FSetting")))
                {
                    if (!tableName.EqualsIgnoreCase("T_BOS_FilterCondition") || (!name.EqualsIgnoreCase("FDataSource_L1") && !name.EqualsIgnoreCase("FDataSource_L2") && !name.EqualsIgnoreCase("FDataSource_L3")))
                    {
                        if (type.EqualsIgnoreCase("NVARCHAR") || type.EqualsIgnoreCase("NVARCHAR2") || type.EqualsIgnoreCase("VARGRAPHIC"))
                        {
                            sqlLiteral.Append("N");
                        }
                        else if (type.EqualsIgnoreCase("DATETIME") || type.EqualsIgnoreCase("DATE"))
                        {
                            sqlLiteral.Append("{ts'");
                        }
                    }
                }
            }
            // The listed string types open a single quote; the matching close is added after the
            // value.
            if (type.EqualsIgnoreCase("NVARCHAR")
                || type.EqualsIgnoreCase("NVARCHAR2")
                || type.EqualsIgnoreCase("VARGRAPHIC")
                || type.EqualsIgnoreCase("VARCHAR")
                || type.EqualsIgnoreCase("VARCHAR2")
                || type.EqualsIgnoreCase("NVARCHAR")
                || type.EqualsIgnoreCase("CHAR")
                || type.EqualsIgnoreCase("CHAR2"))
            {
                sqlLiteral.Append("'");
            }



            // GetDecimal compares numerically, so both 0 and 0.0000 give the literal 0.00.
            if (type.EqualsIgnoreCase("DECIMAL") && rs.GetDecimal(col.Index) == ZERO)
            {
                //如果是小数并且小数为0，则增加两个0，为了保证标准版的sql小数点后有两位
                sqlLiteral.Append("0.00");
            }
            else if (type.EqualsIgnoreCase("XMLTYPE"))
            {
                object utilValue = rs.GetValue(col.Index);
                xmlValue = utilValue == null ? "" : utilValue.ToString();
                // Outside SqlServer and Kdbase the XML is reparsed and only the root element's
                // OuterXml is kept, which drops any declaration. Malformed XML throws an
                // XmlException here, and the null XmlResolver stops external references from being
                // fetched.
                if (base.Context.DatabaseType != DatabaseType.SqlServer && base.Context.DatabaseType != DatabaseType.Kdbase)
                {
                    // 特殊处理：删除xml头
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(xmlValue);
                    xmlValue = doc.DocumentElement.OuterXml;
                }

                // The literal is a placeholder, not the content: null when the column allows
                // nulls, otherwise '<xml></xml>'.
                if (col.IsNull)
                {
                    // 可以为空
                    sqlLiteral.Append("null");
                }
                else
                {
                    // 不可以为空
                    sqlLiteral.Append("'<xml></xml>'");
                }
            }
            else
            {
                object cellValue = rs.GetValue(col.Index);
                string valueText = cellValue == null ? "" : cellValue.ToString();
                // Single quotes are doubled for the SQL literal, and an empty value becomes one
                // space, so '' is written as ' '.
                valueText = valueText.Replace("'", "''");
                if (valueText.Length == 0)
                {
                    valueText = " ";
                }
                sqlLiteral.Append(valueText);
            }
            if (type.EqualsIgnoreCase("NVARCHAR")
                || type.EqualsIgnoreCase("NVARCHAR2")
                || type.EqualsIgnoreCase("VARGRAPHIC")
                || type.EqualsIgnoreCase("VARCHAR")
                || type.EqualsIgnoreCase("VARCHAR2")
                || type.EqualsIgnoreCase("NVARCHAR")
                || type.EqualsIgnoreCase("CHAR")
                || type.EqualsIgnoreCase("CHAR2"))
            {
                sqlLiteral.Append("'");
            }
            else if (type.EqualsIgnoreCase("DATETIME") || type.EqualsIgnoreCase("DATE"))
            {
                // Closes the {ts'...'} escape opened for date types.
                sqlLiteral.Append("'}");
            }
            return sqlLiteral.ToString();
        }

        // 处理xml的特殊字符
        private string HandleXmlSpecialChar(string xmlValue)
        {
            // SecurityElement.Escape runs only when one of the five special characters is present.
            // For example, a<b becomes a&lt;b and an apostrophe becomes &apos;.
            string valueResult = xmlValue;
            /*
            & 用来拼接引用实体的开头。
            < 用于标签的开头。
            ’ 用来引用已加引号属性文本的单引号。
            " 用来引用已加引号属性文本的双引号。

            关于 > 符号，如果不对其进行转义的话，虽然可能不会导致意外的标签，不过为了保证文本编辑的一致性，也许需要将其替换。
            */
            if (valueResult.Contains("&") || valueResult.Contains(">") || valueResult.Contains("<") || valueResult.Contains("'") || valueResult.Contains("\""))
            {
                valueResult = SecurityElement.Escape(xmlValue);
            }

            return valueResult;
        }
        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise the text is parsed, with external
        /// resolution off, and rewritten with indentation, so a parse error propagates to the
        /// caller.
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
