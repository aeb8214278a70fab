/*
 * Turns flow-instance query results into compact text tables and back again. BuildDataSet runs
 * three reads (instance, instance entry and entry amount) through BuildBFDataTable. That method
 * packs each reader row into one comma-joined string of escaped values. For the entry table only,
 * it also gathers target table ids and row ids into the caller's dictionary. BuildDataTables later
 * rebuilds ADO.NET DataTables from such a set, typing each column by the name map that the
 * constructor fills. The file also holds a binder that fixes the BFDataSet element name for
 * serialization, static batch-size settings, and a GZip helper that yields Base64 text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow.Repositories
{
    /// <summary>
    /// 流程数据集处理辅助类
    /// </summary>
    internal class BFDataSetHelper
    {
        /// <summary>
        /// 列定义
        /// </summary>
        private struct Column
        {
            /// <summary>
            /// 名称
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 类型
            /// </summary>
            public string Type { get; set; }

            /// <summary>
            /// 索引（从0开始）
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// 是否可为空
            /// </summary>
            public bool IsNull { get; set; }
        }

        /// <summary>
        /// 最小金额0点（decimal类型）
        /// </summary>
        private decimal ZERO = 0M;

        /// <summary>
        /// 列名到类型的缺省映射字典（大小写不敏感）
        /// </summary>
        private readonly Dictionary<string, Type> _dctColType = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 构造器
        /// </summary>
        public BFDataSetHelper()
        {
            // Columns named here get a concrete DataTable type in BuildDataTable and are parsed
            // back from text by StringToFldValue. Any other column is created as a string column.
            // Lookups ignore letter case.
            _dctColType["FINSTANCEID"] = typeof(string);
            _dctColType["FFLOWID"] = typeof(string);
            _dctColType["FSOURCEID"] = typeof(string);
            _dctColType["FMASTERID"] = typeof(string);
            _dctColType["FSTATUS"] = typeof(string);
            _dctColType["FFIRSTFORMID"] = typeof(string);
            _dctColType["FFIRSTBILLID"] = typeof(long);
            _dctColType["FFIRSTBILLNO"] = typeof(string);
            _dctColType["FSTARTTIME"] = typeof(DateTime);
            _dctColType["FBACKUPTIME"] = typeof(DateTime);

            // Entry-table columns follow; ids such as FLINEID, FSTABLEID, FSID, FTTABLEID and FTID
            // are typed as long, and FISBREAK is also a long.
            _dctColType["FROUTEID"] = typeof(string);
            _dctColType["FINSTANCEID"] = typeof(string);
            _dctColType["FLINEID"] = typeof(long);
            _dctColType["FSTABLENAME"] = typeof(string);
            _dctColType["FSTABLEID"] = typeof(long);
            _dctColType["FSID"] = typeof(long);
            _dctColType["FTTABLENAME"] = typeof(string);
            _dctColType["FTTABLEID"] = typeof(long);
            _dctColType["FTID"] = typeof(long);
            _dctColType["FFIRSTNODE"] = typeof(string);
            _dctColType["FCREATETIME"] = typeof(DateTime);
            _dctColType["FBACKUPTIME"] = typeof(DateTime);
            _dctColType["FISBREAK"] = typeof(long);
            _dctColType["FDETAILID"] = typeof(string);

            // Amount-table columns follow; FAMOUNT is the only decimal, so a stored 0.00 is read
            // back as 0M.
            _dctColType["FROUTEID"] = typeof(string);
            _dctColType["FSOURCEFIELD"] = typeof(string);
            _dctColType["FTARGETFIELD"] = typeof(string);
            _dctColType["FAMOUNT"] = typeof(decimal);
            _dctColType["FCREATETIME"] = typeof(DateTime);
            _dctColType["FBACKUPTIME"] = typeof(DateTime);

        }

        /// <summary>
        /// 根据流程实例数据SQL等构造一个BFDataSet对象
        /// </summary>
        /// <remarks>
        /// 严格来说，业务流程代码不应该依赖O/R Mapping层次中的类型（如SqlObject），
        /// 这种做法属于贪图方便的权宜之计。
        /// </remarks>
        /// <param name="ctx">上下文</param>
        /// <param name="readInst">读取流程实例数据SQL</param>
        /// <param name="readEntry">读取流程实例分录数据SQL</param>
        /// <param name="readAmount">读取流程分录金额数据SQL</param>
        /// <param name="dctTargetEntityIds">目标分录数据的实体和内码字典</param>
        /// <returns></returns>
        public BFDataSet BuildDataSet(Context ctx, SqlObject readInst, SqlObject readEntry, SqlObject readAmount, ref Dictionary<long, HashSet<long>> dctTargetEntityIds)
        {
            // Tables are added in a fixed order (instance, entry, amount), and BuildDataTables
            // returns its DataTables in that same order.
            BFDataSet result = new BFDataSet();
            result.Tables = new List<BFDataTable>();

            // 流程实例数据
            BFDataTable table = BuildBFDataTable(ctx, "t_BF_InstBackUp", readInst, new HashSet<string>(), ref dctTargetEntityIds);
            result.Tables.Add(table);

            // 流程实例分录数据
            table = BuildBFDataTable(ctx, "t_BF_InstEntryBackUp", readEntry, new HashSet<string>(), ref dctTargetEntityIds);
            result.Tables.Add(table);

            // The amount table's name makes RecordTargetEntityId return at once, so only the entry
            // read above adds ids to dctTargetEntityIds.
            table = BuildBFDataTable(ctx, "t_BF_InstAmountBackUp", readAmount, new HashSet<string>(), ref dctTargetEntityIds);
            result.Tables.Add(table);

            return result;
        }

        /// <summary>
        /// 根据DataSet建立DataTable集合，便于批量添加数据库记录
        /// </summary>
        /// <param name="bfDataSet">DataSet</param>
        /// <returns>DataTable集合</returns>
        public List<DataTable> BuildDataTables(BFDataSet bfDataSet)
        {
            List<DataTable> result = new List<DataTable>();
            // A null set gives an empty list rather than an exception.
            if (bfDataSet == null) return result;

            foreach (var table in bfDataSet.Tables)
            {
                // Each BFDataTable becomes one DataTable of the same name, so the result lines up
                // one-to-one with bfDataSet.Tables.
                DataTable dt = BuildDataTable(table);
                result.Add(dt);
            }

            return result;
        }

        /// <summary>
        /// 建立BFDataTable对象
        /// </summary>
        /// <remarks>
        /// 严格来说，业务流程代码不应该依赖O/R Mapping层次中的类型（如SqlObject），
        /// 这种做法属于贪图方便的权宜之计。
        /// </remarks>
        /// <param name="ctx">上下文</param>
        /// <param name="tableName">表名</param>
        /// <param name="sqlReadData">SQL对象</param>
        /// <param name="noOutFields">不输出的字段列表（均转小写）</param>
        /// <param name="dctTargetEntityIds">目标分录数据的实体和内码字典</param>
        /// <returns>BFDataTable对象</returns>
        private BFDataTable BuildBFDataTable(Context ctx, string tableName, SqlObject sqlReadData, HashSet<string> noOutFields, ref Dictionary<long, HashSet<long>> dctTargetEntityIds)
        {
            // Null is treated as an empty exclusion set, so every column is written.
            if (noOutFields == null) noOutFields = new HashSet<string>();

            BFDataTable result = new BFDataTable();
            result.TableName = tableName;

            // The using block disposes the reader even if a conversion below throws.
            using (IDataReader rs = DBUtils.ExecuteReader(ctx, sqlReadData.Sql, sqlReadData.Param))
            {
                // The schema table has one row per result column in reader order, which is what
                // keeps i equal to the reader ordinal.
                DataTable schemaTable = rs.GetSchemaTable();

                List<Column> cols = new List<Column>();
                int i = 0;   // 当前字段在记录中的索引
                // fldNames becomes FldNames, and each row's values are later built from cols in
                // that same order.
                HashSet<string> fldNames= new HashSet<string>();
                foreach (DataRow r in schemaTable.Rows)
                {
                    string colName = r["ColumnName"].ToString();
                    // An excluded column still advances i, so the indexes stored for later columns
                    // stay equal to their reader ordinals.
                    if (noOutFields.Contains(colName, StringComparer.OrdinalIgnoreCase))
                    {
                        // 不输出的字段
                        i++;
                        continue;
                    }

                    // ProviderType is mapped to a type name for the current database type;
                    // FldValueToString branches on that name.
                    string colType = DBUtils.GetColumnType((int)r["ProviderType"], ctx.DatabaseType);

                    // Index is the reader ordinal used by FldValueToString to fetch the value;
                    // IsNull is copied from the schema's AllowDBNull.
                    Column col = new Column { Name = colName, Type = colType, Index = i, IsNull=(bool)r["AllowDBNull"] };
                    cols.Add(col);
                    fldNames.Add(colName);

                    i++;
                }

                // Names and values are both joined with commas. The names are the read SQL's column
                // names; in each value a backslash becomes \\ and a comma \, so that BuildDataTable
                // splits the row only at the joining commas.
                result.FldNames = String.Join(",", fldNames);
                // Rows are read only after the column list is complete, and each row stores values
                // just for the columns in cols.
                result.Rows = new List<BFDataRow>();
                while (rs.Read())
                {
                    List<string> fldValues = new List<string>();
                    foreach (var col in cols)
                    {
                        // FldValueToString returns the text null for a database NULL, and
                        // StringToFldValue turns that text back into null.
                        string fldValue = FldValueToString(col, rs);
                        // For example, the value a\b,c is stored as a\\b\,c.
                        fldValues.Add(fldValue.Replace(@"\", @"\\").Replace(",", @"\,"));
                    }

                    BFDataRow row = new BFDataRow();
                    // One escaped, comma-joined string is stored per reader row, so a table with n
                    // output columns gets n values in every row.
                    row.FldValues = String.Join(",", fldValues);
                    // After the row is stored, the same reader position is handed to
                    // RecordTargetEntityId, which reads its target columns by name.
                    result.Rows.Add(row);

                    // 记录目标分录数据的实体ID和内码
                    RecordTargetEntityId(tableName, rs, ref dctTargetEntityIds);
                }
                
                rs.Close();
            }

            return result;
        }

        /// <summary>
        /// 根据BFDataTable构造DataTable
        /// </summary>
        /// <param name="bfDataTable">BFDataTable</param>
        /// <returns>DataTable</returns>
        private DataTable BuildDataTable(BFDataTable bfDataTable)
        {
            DataTable result = new DataTable();
            result.TableName = bfDataTable.TableName;

            // Column names are split on plain commas; unlike the values, they carry no escaping.
            string[] colNames = bfDataTable.FldNames.Split(',');
            foreach (var colName in colNames)
            {
                Type colType = null;
                // A mapped name takes its type from _dctColType, ignoring case. For example,
                // FAMOUNT becomes a decimal column, while an unmapped name becomes a string
                // column.
                if (!_dctColType.TryGetValue(colName, out colType))
                {
                    colType = typeof(string);
                }
                // DataType can still be set here because the table has no rows yet.
                var col = result.Columns.Add(colName);
                col.DataType = colType;
            }

            // BeginLoadData suspends notifications, index maintenance and constraints during the
            // load. EndLoadData restores them.
            result.BeginLoadData();
            if (bfDataTable.Rows != null)
            {
                foreach (var row in bfDataTable.Rows)
                {
                    // There is one slot per column; any slot the split does not fill stays null.
                    var fldInsts = new Object[colNames.Length];
                    // Only a comma behind an even run of backslashes joins two values; \\ and \, are
                    // read back as \ and ,. A row with fewer values leaves the remaining slots null.
                    var valuesInst = Regex.Split(row.FldValues, @"(?<=(?<!\\)(?:\\\\)*),");
                    for (int i = 0; i < valuesInst.Length; i++)
                    {
                        // Piece i is paired with colNames[i], so the values must keep the order of
                        // FldNames.
                        fldInsts[i] = StringToFldValue(colNames[i], Regex.Replace(valuesInst[i], @"\\([\\,])", "$1"));
                    }
                    // With acceptChanges set to true, each loaded row ends up Unchanged rather
                    // than Added.
                    result.LoadDataRow(fldInsts, true);
                }
            }
            result.EndLoadData();

            return result;
        }

        /// <summary>
        /// 记录目标分录数据的实体和内码（流程分录数据表特有处理）
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="rs">数据库记录</param>
        /// <param name="dctTargetEntityIds">目标分录数据的实体和内码字典</param>
        private void RecordTargetEntityId(string tableName, IDataReader rs, ref Dictionary<long, HashSet<long>> dctTargetEntityIds)
        {
            // Only the instance entry backup table carries target columns, and the name is
            // compared ignoring case; every other table returns at once.
            if (!StringUtils.EqualsIgnoreCase(tableName, "t_BF_InstEntryBackUp")) return;

            // FTTableId and FTId are read by name from the current reader row rather than from the
            // stored text, so they are recorded even if excluded from output. Convert.ToInt64
            // fails on a DBNull value.
            long tEntityKey = Convert.ToInt64(rs["FTTableId"]);
            long tId = Convert.ToInt64(rs["FTId"]);

            HashSet<long> tSet = null;
            // Ids are grouped per target table id, and a set is created the first time a table id
            // appears. For example, rows (5,100), (5,100) and (5,101) give 5 → {100, 101}, because
            // the HashSet drops the repeat.
            if (!dctTargetEntityIds.TryGetValue(tEntityKey, out tSet))
            {
                tSet = new HashSet<long>();
                dctTargetEntityIds[tEntityKey] = tSet;
            }
            if (!tSet.Contains(tId))
            {
                tSet.Add(tId);
            }
        }

        /// <summary>
        /// 将指定记录中指定索引的字段值转换为字符串
        /// </summary>
        /// <param name="col">列定义</param>
        /// <param name="rs">记录</param>
        /// <returns>字符串表示</returns>
        private string FldValueToString(Column col, IDataReader rs)
        {
            // NULL is checked first, so no typed getter below ever receives a NULL value.
            bool isNULL = rs.GetValue(col.Index) == DBNull.Value;
            if (isNULL)
            {
                return "null";
            }

            string colType = col.Type;
            string value = String.Empty;

            // GetDecimal is called only for DECIMAL columns, because the type test is evaluated
            // first. The 0.00 text parses back to 0 for decimal-typed columns.
            if (StringUtils.EqualsIgnoreCase(colType, "DECIMAL") && rs.GetDecimal(col.Index) == ZERO)
            {
                // ZERO=0M金额0点不存，直接用默认值0.00，以节省数据库存储空间
                value = "0.00";
            }
            else if (StringUtils.EqualsIgnoreCase(colType, "XMLTYPE"))
            {
                // 暂时屏蔽直接保存该类型
                value = "null";
            }
            else if (StringUtils.EqualsIgnoreCase(colType, "DATETIME")
                 || StringUtils.EqualsIgnoreCase(colType, "DATE"))
            {
                var dateValue = rs.GetValue(col.Index);
                if (dateValue != null)
                {
                    // The pattern writes year-month-day, then two spaces, then 24-hour time;
                    // Convert.ToDateTime in StringToFldValue reads this layout back.
                    value = Convert.ToDateTime(dateValue).ToString("yyyy-MM-dd  HH:mm:ss");
                }
                else
                {
                    value = "";
                }

            }
            else if (StringUtils.EqualsIgnoreCase(colType, "Blob"))
            {
                // Like XMLTYPE, Blob values are written as the text null and so load back as null.
                value = "null";
            }
            else
            {
                // All other types use the value's ToString, which formats numbers with the current
                // culture.
                object obj_value = rs.GetValue(col.Index);
                string str_value = (obj_value == null) ? string.Empty : obj_value.ToString();
                value = str_value;
            }

            return value;

        }

        /// <summary>
        /// 将字符串值转换为适合DataTable的列值
        /// </summary>
        /// <param name="colName">列名</param>
        /// <param name="value">字符串值</param>
        /// <returns>DataTable的列值</returns>
        private object StringToFldValue(string colName, string value)
        {
            // The text null in any letter case yields null, so DBNull, XMLTYPE and Blob values all
            // load as null.
            if (StringUtils.EqualsIgnoreCase("null", value)) return null;

            Type colType = null;
            if (!_dctColType.TryGetValue(colName, out colType))
            {
                return null;
            }

            // The conversion follows the column's mapped type. Convert throws a FormatException on
            // text that does not parse, such as abc in a long column.
            if (colType == typeof(long))
            {
                return Convert.ToInt64(value);
            }
            else if (colType == typeof(decimal))
            {
                return Convert.ToDecimal(value);
            }
            else if (colType == typeof(DateTime))
            {
                return Convert.ToDateTime(value);
            }
            else
            {
                // String-typed columns keep the unescaped text as it is.
                return value;
            }
        }

    }

    /// <summary>
    /// 批量状态绑定器
    /// </summary>
    internal sealed class BFDataSetBinder : DcxmlBinder
    {
        /// <summary>
        /// 状态名对应的数据实体映射
        /// </summary>
        private readonly Dictionary<string, IDataEntityType> _dts;

        /// <summary>
        /// Registers only BFDataSet, under its entity type name with any `1 suffix removed, so that
        /// name is the only element TryBindToType accepts.
        /// </summary>
        public BFDataSetBinder()
        {
            _dts = new Dictionary<string, IDataEntityType>();

            IDataEntityType dt = OrmUtils.GetDataEntityType(typeof(BFDataSet));
            _dts.Add(dt.Name.Replace("`1", ""), dt);
        }

        /// <summary>
        /// The element name lookup uses the dictionary's default comparer, so it is case-sensitive;
        /// an unknown element yields false and a null result.
        /// </summary>
        public override bool TryBindToType(string elementName, IDictionary<string, string> attributes, out IDataEntityType result)
        {
            return (_dts.TryGetValue(elementName, out result));
        }

        /// <summary>
        /// When the base binder has no type for the object, the type is derived from the object's
        /// runtime class; a null object still gets the base result.
        /// </summary>
        public override IDataEntityType GetDataEntityType(Object dataEntity)
        {
            IDataEntityType dt = base.GetDataEntityType(dataEntity);
            if (dt == null && dataEntity != null)
            {
                return OrmUtils.GetDataEntityType(dataEntity.GetType());
            }

            return dt;
        }

        /// <summary>
        /// Strips the same suffix as the constructor, so the names written on save match the names
        /// looked up on load.
        /// </summary>
        public override string BindToName(IDataEntityType dt)
        {
            return base.BindToName(dt).Replace("`1", "");
        }
    }


    /// <summary>
    /// The batch settings are public static mutable fields, so an assignment changes the value for
    /// every user in the process; the instance constructor sets nothing.
    /// </summary>
    internal class BatchCountInfo
    {
        // 流程实例备份配置
        public static int InstBatchCount = 100;
        public static int InstMaxBatch = 100;
        public static int InstTopCount = 10000;

        public BatchCountInfo()
        {
        }

        // 流程进度快照配置
        public static int SnapBatchCount = 10;

        public static int SnapMaxBatch = 100;

        public static int SnapTopCount = 1000;

        // 流程进度快照压缩配置
        public static int SnapCompressBatchCount = 1;

        public static int SnapCompressMaxBatch = 1000;

        public static int SnapCompressTopCount = 1000;

        // 流程实例压缩配置
        public static int InstCompressBatchCount = 10;

        public static int InstCompressMaxBatch = 1000;

        public static int InstCompressTopCount = 10000;


    }

    /// <summary>
    /// GZip压缩辅助类
    /// </summary>
    internal class MSGZipWrapper
    {
        /// <summary>
        /// 压缩字符串，返回Base64表示
        /// </summary>
        /// <param name="str">原字符串</param>
        /// <returns>压缩后的Base64字符串</returns>
        public static string Compress(string str)
        {
            // Encoding.Default is the platform default encoding, and Decompress uses it as well.
            // Text therefore round-trips only when both ends share that encoding and it can
            // represent every character.
            byte[] rawBytes = Encoding.Default.GetBytes(str);
            // Encoding to Base64 and decoding it again gives back exactly rawBytes, so the bytes
            // compressed are the encoded text bytes.
            string base64 = Convert.ToBase64String(rawBytes);
            byte[] bytes = Convert.FromBase64String(base64);
            byte[] zipped = Compress(bytes);
            // The compressed bytes are Base64-encoded so the result can be stored as text.
            string result = Convert.ToBase64String(zipped);
            return result;
        }

        /// <summary>
        /// 压缩字节数组
        /// </summary>
        /// <param name="bytes">原字节数组</param>
        /// <returns>压缩后的字节数组</returns>
        public static byte[] Compress(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Closing the GZip stream writes its final block and footer, so ToArray must come
                // after Close or the output would be cut short. Close also closes ms, but
                // MemoryStream.ToArray still works on a closed stream.
                GZipStream zip = new GZipStream(ms, CompressionMode.Compress);
                zip.Write(bytes, 0, bytes.Length);
                zip.Close();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 解压Base64表示的压缩字符串
        /// </summary>
        /// <param name="str">压缩后的Base64字符串</param>
        /// <returns>原字符串</returns>
        public static string Decompress(string str)
        {
            // Expects the Base64 of GZip data as produced by Compress(string); invalid Base64
            // throws a FormatException.
            byte[] zipped = Convert.FromBase64String(str);
            byte[] bytes = Decompress(zipped);
            string result = Encoding.Default.GetString(bytes);
            return result;
        }

        /// <summary>
        /// 解压字节数组
        /// </summary>
        /// <param name="bytes">压缩后的字节数组</param>
        /// <returns>原字节数组</returns>
        public static byte[] Decompress(byte[] bytes)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (MemoryStream input = new MemoryStream(bytes))
                {
                    GZipStream zip = new GZipStream(input, CompressionMode.Decompress);
                    // CopyTo reads until the GZip stream ends, so output holds all the
                    // decompressed bytes before ToArray is called.
                    zip.CopyTo(output);
                    zip.Close();
                    return output.ToArray();
                }
            }
        }

        public MSGZipWrapper()
        {
        }
    }
}
