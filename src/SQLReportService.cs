/*
 * Turns a report's SQL data source and the user's filter rows into data the report grid can page
 * through. CreateDirectSqlData swaps each filter keyword in the SQL text for an inlined literal, a
 * quoted list or a named parameter. It then fills in built-in variables and either runs a stored
 * procedure into an in-memory DataTable or copies the query into a temporary table numbered by
 * FIDENTITYID. When the filter asks for grouping with summary fields, that table is rebuilt with
 * GROUP BY ... WITH ROLLUP subtotal rows placed among the detail rows and renumbered, and the
 * intermediate tables are dropped. GetData reads a row window from such a table, and
 * CreateRptGridField decides which columns show and in what order.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using static Kingdee.BOS.Core.Enums.BOSEnums;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SummaryField = Kingdee.BOS.Core.Report.SummaryField;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Holds no fields, so everything a call needs travels through its parameters and the temporary
    /// tables it creates.
    /// </summary>
    public class SQLReportService : ISQLReportService
    {
        private const int SqlTypeSqlServer = 1;
        private const int SqlTypeOracle = 2;
        private const int SqlTypeMySql = 3;

        /// <summary>
        /// 查询数据。通过表名或者查询SQL来查询数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="tableName">表名或者是查询SQL(可能需要做转换处理)</param>
        /// <param name="startRow">开始行</param>
        /// <param name="endRow">结束行</param>
        /// <param name="orderInfo">排序</param>
        /// <returns></returns>
        public DataTable GetData(Context ctx, string tableName, int startRow, int endRow, string orderInfo = null)
        {
            // orderInfo and tableName are formatted straight into the statement, so they must be
            // valid SQL fragments. The bounds are inclusive and 1-based because row_number starts
            // at 1. For example, startRow 1 and endRow 50 returns the first 50 rows, with an extra
            // num column in front.
            string sql;
            if (!string.IsNullOrEmpty(orderInfo))
            {
                sql = string.Format("SELECT * FROM (SELECT row_number() over (ORDER BY {0}) as num, {1}.* FROM {1}) orderTable WHERE num BETWEEN {2} AND {3}", orderInfo, tableName, startRow, endRow);
            }
            else
            {
                // Without an ordering, the window is taken on fidentityid. This relies on the
                // table being numbered consecutively from 1, as the temp tables built below are.
                sql = string.Format("SELECT * FROM {0} WHERE fidentityid BETWEEN {1} AND {2}", tableName, startRow, endRow);
            }

            return GetData(ctx, sql);
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        private DataTable GetData(Context ctx, string sql)
        {
            // Only the first result set is returned, and any further tables in the DataSet are
            // ignored.
            var ds = DBUtils.ExecuteDataSet(ctx, sql);
            return ds.Tables[0];
        }

        /// <summary>
        /// 是否为长日期（日期时间）
        /// </summary>
        /// <returns></returns>
        private bool IsLongDate(SQLFilterRow filterRow)
        {
            // Returns true only when the filter field's editor descriptor has xtype
            // "datetimefield". A null row or a null editor gives false, but FilterField itself
            // must not be null.
            string xtype;
            if (filterRow != null
                && filterRow.FilterField.Editor != null
                && filterRow.FilterField.Editor.TryGetValue<string>("xtype", "", out xtype)
                && xtype == "datetimefield")
            {
                return true;
            }

            return false;
        }
        private bool IsDateField(SQLFilterRow filterRow)
        {
            // Same test as IsLongDate but for xtype "datefield", so a row matches at most one of
            // the two.
            string xtype;
            if (filterRow != null
                && filterRow.FilterField.Editor != null
                && filterRow.FilterField.Editor.TryGetValue<string>("xtype", "", out xtype)
                && xtype == "datefield")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inlines a comma-separated value as a quoted list rather than a parameter. For example,
        /// "a,b,,c" becomes 'a','b','c': the empty piece is dropped. A null or all-empty value
        /// becomes '' so the surrounding IN (...) still parses.
        /// </summary>
        private string AddQuoteSymbol(string sql, string keyWord, string rowValue)
        {
            // 如果要查询的信息有多个值(以逗号分割),而且在参数里采用了KeyWord=@KeyWord(没有加单引号)拼接，那么需要给每个值增加单引号
            string rows = rowValue ?? string.Empty;
            // sql注入，对单引号做下转换
            rows = rows.Replace("'", "''");
            // Pieces are not trimmed, so "a, b" produces 'a',' b' with the leading space kept.
            string[] strArr = rows.Split(',');
            var listItem = strArr.Where(s => !string.IsNullOrEmpty(s)).ToList();
            var addQuoteString = listItem.Count == 0 ? "''" : string.Join(",", (listItem.Select(s => string.Format("'{0}'", s))));
            // The quoted form 'KW' is replaced first so that IN ('KW') and IN (KW) both end as IN
            // ('a','b'). Replacing the bare keyword first would leave doubled quotes around the
            // list.
            sql = sql.Replace(string.Format("'{0}'", keyWord), addQuoteString)
                     .Replace(keyWord, addQuoteString);
            return sql;
        }

        /// <summary>
        /// 用过滤值替换关键字：引号内的关键字替换为值（单引号转义），引号外的替换为参数，值作为参数传入，不拼进SQL
        /// </summary>
        private string ReplaceKeyWord(string sql, string keyWord, string value, List<SqlParam> paramList)
        {
            // The parameter name is the keyword with every # and @ removed, plus a leading @. For
            // example, "#Dept#" becomes "@Dept". Occurrences are handled left to right, and text
            // between them is copied unchanged.
            string paramName = "@" + keyWord.Replace("#", "").Replace("@", "");
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            int index;
            while ((index = sql.IndexOf(keyWord, pos, StringComparison.Ordinal)) >= 0)
            {
                // Counting the single quotes before an occurrence in the original text tells
                // whether it sits inside a string literal. An odd count means it is inside, so the
                // value is inlined with quotes doubled. For example, in LIKE '%#N#%' there is one
                // quote before the keyword. Outside literals the keyword becomes the parameter. An
                // empty value is always inlined, so the keyword simply disappears.
                bool asValue = value.Length == 0 || sql.Take(index).Count(c => c == '\'') % 2 == 1;
                sb.Append(sql, pos, index - pos).Append(asValue ? value.Replace("'", "''") : paramName);
                // Each parameter name is registered once. If two keywords reduce to the same name,
                // the value registered first is the one bound.
                if (!asValue && !paramList.Any(p => p.Name == paramName))
                {
                    paramList.Add(new SqlParam(paramName, KDDbType.String, value));
                }
                // Scanning resumes in the original text after the keyword, so inserted values are
                // never searched again for the keyword.
                pos = index + keyWord.Length;
            }

            // With no occurrence at all, the whole original text is copied back unchanged.
            return sb.Append(sql, pos, sql.Length - pos).ToString();
        }


        /// <summary>
        /// 生成简单报表以SQL语句为数据源的取数据
        /// </summary>
        public SqlReportQueryResult CreateDirectSqlData(Context ctx, SQLFilterParameter filter, SQLDataSource sqlDataSource)
        {
            // Only the data source is checked here; filter and its SQLFilterRows must also be
            // non-null for the loop below.
            if (sqlDataSource == null)
            {
                throw new KDException("", ResManager.LoadKDString("数据源不能为空。", "002002030034251", SubSystemType.BOS));
            }

            var result = new SqlReportQueryResult();

            // paramList gathers the parameters created by ReplaceKeyWord. It is bound by the
            // temp-table statement and by the SQL Server procedure call, while the non-SQL Server
            // procedure path builds its own list.
            var sql = sqlDataSource.SQL;		// 取SQL语句
            var paramList = new List<SqlParam>();
            foreach (var filterRow in filter.SQLFilterRows)
            {
                // Branches are tried in order and the first match wins: date-time fields, date
                // fields, keywords RegexUtil.IsSqlInSentence matches, quoted keywords with values
                // containing quotes, then everything else. A date-time value is parsed with
                // DateTime.Parse and inlined as text at every occurrence, so the SQL must quote
                // the keyword itself.
                if (IsLongDate(filterRow) && !string.IsNullOrEmpty(filterRow.Value))
                {
                    var filterValue = GetSpecialWordValue(ctx, filterRow.Value);
                    DateTime windowTime = ctx.CurrentUserTimeZone.ConvertTime(DateTime.Parse(filterValue), ctx.SystemTimeZone);    // 转为字典里配置的时区Id的时间
                    sql = sql.Replace(filterRow.FilterField.KeyWord, windowTime.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                else if (IsDateField(filterRow) && !string.IsNullOrEmpty(filterRow.Value))
                {
                    // Unlike date-time fields, plain dates go through ReplaceKeyWord and become a
                    // string parameter when the keyword stands outside quotes.
                    var filterValue = GetSpecialWordValue(ctx, filterRow.Value);
                    sql = ReplaceKeyWord(sql, filterRow.FilterField.KeyWord, filterValue, paramList);
                }
                else if (RegexUtil.IsSqlInSentence(sql, filterRow.FilterField.KeyWord))
                {
                    sql = AddQuoteSymbol(sql, filterRow.FilterField.KeyWord, filterRow.Value);
                }
                //只有当filterRow.Value 非空 且 抓起中间含有单引号时，且找到 '关键字' 情况时才进行单引号替换，其他情况走常规替换流程
                else if (filterRow.Value != null && filterRow.Value.Contains('\'') && new Regex(string.Format("'%?{0}%?'", filterRow.FilterField.KeyWord)).IsMatch(sql))
                {
                    sql = sql.Replace(filterRow.FilterField.KeyWord, filterRow.Value.Replace("'", "''"));
                }
                else
                {
                    // A null value is turned into "", which ReplaceKeyWord always inlines,
                    // removing the keyword from the text.
                    sql = ReplaceKeyWord(sql, filterRow.FilterField.KeyWord, string.IsNullOrEmpty(filterRow.Value) ? "" : filterRow.Value, paramList);
                }
            }

            // 过滤出系统内置变量
            var sysKeyWords = sqlDataSource.KeyWordList.Where(k => k.DataSource == "-1").ToList();
            // Built-in variables are replaced as plain text after the filter rows, so a keyword
            // already consumed by a filter row is no longer present here. An unrecognised name
            // becomes an empty string.
            foreach (var item in sysKeyWords)
            {
                var value = GetSysValue(ctx, item);
                sql = sql.Replace(item.KeyWord, string.IsNullOrEmpty(value) ? "" : value);
            }

            // The statement is wrapped as a subquery further on, where a trailing semicolon would
            // break the syntax.
            sql = DbQueryUtils.RemoveSqlEndSemicolon(sql);

            // Only one of DataSource or TableName is set on the result, depending on whether the
            // source is a stored procedure.
            if (sqlDataSource.IsStoredProc)
            {
                result.DataSource = CreateDataByProc(ctx, filter, sqlDataSource, sql, paramList);
            }
            else
            {
                // 获取统计的临时数据
                result.TableName = CreateGroupSummaryTempData(ctx, filter, sqlDataSource, sql, paramList);
            }

            // Column layout depends only on the filter and the data source, not on which data path
            // ran.
            result.RptGridFields = CreateRptGridField(filter, sqlDataSource);

            return result;
        }

        /// <summary>
        /// 生成报表列
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private List<RptFilterGridField> CreateRptGridField(SQLFilterParameter filter, SQLDataSource sqlDataSource)
        {
            // Returns an empty list when filter, data source or its FieldList is null.
            // filter.ColumnInfo is used without a check, so it must be non-null.
            var rptGridFields = new List<RptFilterGridField>();
            if (filter == null
                || sqlDataSource == null
                || sqlDataSource.FieldList == null)
            {
                return rptGridFields;
            }
            // 先排序后，再分组
            IEnumerable<string> keys = filter.ColumnInfo.OrderBy(p => p.ColIndex).Select(p => p.Key);
            List<string> keyColumns = keys.ToList();
            string groupColumns = filter.GroupbyString == null ? "" : filter.GroupbyString;
            // Splitting an empty group string yields a single empty entry, which matches no field.
            // Group names are compared case-sensitively here, while column keys are matched
            // ignoring case.
            List<string> listGroupColumns = groupColumns.Split(',').ToList();
            List<RptFilterGridField> rptFilterGridFieldsGroup = new List<RptFilterGridField>();
            // 便于后续的排序操作
            if (keyColumns.Count == 0)
            {
                // With no column info, every visible field is taken in FieldList order. Otherwise
                // the fields follow ColIndex order, Visible is not consulted, and keys missing
                // from FieldList are skipped.
                foreach (var o in sqlDataSource.FieldList)
                {
                    if (o.Visible)
                    {
                        // 对要求分组的列做处理
                        if (listGroupColumns.Contains(o.FieldName))
                        {
                            rptFilterGridFieldsGroup.Add(o);
                        }
                        else
                        {
                            rptGridFields.Add(o);
                        }
                    }
                }
            }
            else
            {
                // Each ColumnInfo key picks the first FieldList entry whose name matches it
                // ignoring case.
                foreach (var sKey in keyColumns)
                {
                    RptFilterGridField rptGridField = sqlDataSource.FieldList.FirstOrDefault(o => o.FieldName.EqualsIgnoreCase(sKey));
                    if (rptGridField != null)
                    {
                        // 对要求分组的列做处理
                        if (listGroupColumns.Contains(rptGridField.FieldName))
                        {
                            rptFilterGridFieldsGroup.Add(rptGridField);
                        }
                        else
                        {
                            rptGridFields.Add(rptGridField);
                        }
                    }
                }
            }
            // 分组列放在最前面
            if (rptFilterGridFieldsGroup.Count > 0)
            {
                // Group columns are moved to the front in GroupbyString order. For example, with
                // GroupbyString "FDEPT,FYEAR" and columns FAMT, FYEAR, FDEPT, FDEPT is inserted at
                // 0 and FYEAR at 1, giving FDEPT, FYEAR, FAMT.
                int groupIndex = 0;

                foreach (var groupColumn in listGroupColumns)
                {
                    RptFilterGridField rf = rptFilterGridFieldsGroup.FirstOrDefault(o => o.FieldName == groupColumn);

                    if (rf != null)
                    {
                        rptGridFields.Insert(groupIndex++, rf);
                    }
                }
            }

            return rptGridFields;
        }

        /// <summary>
        /// Calls a stored procedure and returns its rows as a DataTable numbered 1..n in
        /// FIDENTITYID, matching the numbering of the temp-table path.
        /// </summary>
        private DataTable CreateDataByProc(Context ctx, SQLFilterParameter filter, SQLDataSource sqlDataSource, string sql, List<SqlParam> paramList)
        {
            DataTable result;

            // Outside SQL Server, the procedure is called by name with parameters built from
            // KeyWordList rather than by running the substituted text.
            if (sqlDataSource.SQLType != SqlTypeSqlServer)
            {
                string procName = "";
                string processName = "";
                // "execute" is tested before "exec" because "exec" is a prefix of "execute".
                // "call" is checked on its own, and with no known prefix the whole text is taken
                // as the name.
                if (sqlDataSource.SQL.Trim().ToLowerInvariant().StartsWith("execute"))
                {
                    processName = "execute";
                }
                else if (sqlDataSource.SQL.Trim().ToLowerInvariant().StartsWith("exec"))
                {
                    processName = "exec";
                }
                if (sqlDataSource.SQL.Trim().ToLowerInvariant().StartsWith("call"))
                {
                    processName = "call";
                }
                // The name comes from the untouched data-source SQL, lower-cased, cut at the first
                // "(" or else the first space. For example, "EXEC MyProc(@a)" gives "myproc" and
                // "call p_rep @x" gives "p_rep".
                procName = sqlDataSource.SQL.Trim().ToLowerInvariant().Substring(processName.Length).Trim();
                if (procName.IndexOf('(') != -1)
                {
                    procName = procName.Substring(0, procName.IndexOf('('));
                }
                else if (procName.IndexOf(' ') != -1)
                {
                    procName = procName.Substring(0, procName.IndexOf(' '));
                }

                List<SqlParam> list = new List<SqlParam>();
                // One input parameter is created per keyword, in KeyWordList order. Its value
                // comes from the first filter row with the same keyword and is then defaulted or
                // converted by ParseFromKeyWordValueType. Built-in variables replace that value
                // with GetSysValue's text but keep the type from ValueType.
                foreach (RptKeyWordField keyWord in sqlDataSource.KeyWordList)
                {
                    string keyName = keyWord.KeyWord;
                    keyName = keyName.Replace("#", "");
                    keyName = keyName.Replace("@", "");
                    object value = null;
                    SQLFilterRow row = filter.SQLFilterRows.FirstOrDefault((SQLFilterRow f) => (f.FilterField.KeyWord == keyWord.KeyWord));
                    if (row != null)
                    {
                        value = row.Value;
                    }
                    DbType dbType = ParseFromKeyWordValueType(ctx, keyWord.ValueType, ref value);
                    if (keyWord.DataSource == "-1")
                    {
                        value = GetSysValue(ctx, keyWord);
                    }

                    list.Add(new SqlParam("@" + keyName, dbType, value, ParameterDirection.Input));
                }

                // 给存储过程增加输出游标
                list.Add(new SqlParam("cur", DbType.Object, null, ParameterDirection.Output));

                procName = "/*dialect*/" + procName;
                // A "cur" output parameter is appended last, after all keyword parameters, for the
                // procedure's rows. DatabaseType.Oracle is passed for every non-SQL Server type,
                // the MySql value included.
                result = new SQLScriptService().GetDataFromStoredProc(ctx, DatabaseType.Oracle, procName, list);
            }
            else
            {
                // SQL Server runs the fully substituted text, binding the parameters gathered by
                // ReplaceKeyWord.
                result = new SQLScriptService().GetDataFromStoredProc(ctx, DatabaseType.MS_SQL_Server, "/*dialect*/" + sql, paramList);
            }

            // 需要排序列
            if (!result.Columns.Contains("FIDENTITYID"))
            {
                // A missing FIDENTITYID column is added, and the loop below always overwrites it
                // with 1..n in row order, replacing any values the procedure returned.
                result.Columns.Add("FIDENTITYID", typeof(Int64));
            }

            // 自增长和oracle默认自增长一致
            Int64 index = 1;
            foreach (DataRow row in result.Rows)
            {
                row["FIDENTITYID"] = index++;
            }

            return result;
        }

        /// <summary>
        /// 创建带分组汇总的临时数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="filter"></param>
        /// <param name="sqlDataSource"></param>
        /// <param name="sql"></param>
        /// <param name="paramList">sql中过滤值的参数</param>
        /// <returns></returns>
        private string CreateGroupSummaryTempData(Context ctx, SQLFilterParameter filter, SQLDataSource sqlDataSource, string sql, List<SqlParam> paramList)
        {
            //创建临时数据信息
            string tablename = TemporaryTableUtil.CreateTemporaryTableName(ctx.GetQueryDBContext());  // 创建的表名length限制
            // Copies the substituted query into a new temporary table and adds FIDENTITYID
            // numbered from 1. If grouping and summaries are requested, it builds a second,
            // rolled-up table instead and returns that table's name.
            StringBuilder sb = new StringBuilder();

            if (sqlDataSource.SQLType == SqlTypeSqlServer || sqlDataSource.SQLType == SqlTypeMySql)
            {
                // 增加一个FIDENTITYID_SEQ字段，保证后续行号排序能达到想要效果
                sb.AppendFormat("Select B.*,ROW_NUMBER() OVER(ORDER BY FIDENTITYID_SEQ) FIDENTITYID INTO {0} FROM (", tablename);
                // The line break before the closing parenthesis keeps a trailing -- comment in the
                // user's SQL from commenting out the parenthesis.
                sb.AppendFormat("Select A.*,1 FIDENTITYID_SEQ FROM ({0} \r\n) A", sql);
                sb.AppendLine(") B");
            }
            else
            {
                sb.AppendFormat("CREATE TABLE {0} AS SELECT A.*, ROWNUM  FIDENTITYID FROM ({1} \r\n) A", tablename, sql);
            }

            if (sqlDataSource.SQLType == SqlTypeSqlServer
                || sqlDataSource.SQLType == SqlTypeOracle)
            {
                sb.Insert(0, "/*dialect*/");
            }

            // This is where the @names inserted by ReplaceKeyWord are bound to their values.
            DBUtils.Execute(ctx, sb.ToString(), paramList);

            //没有分组
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.GroupbyString))
            {
                // With no grouping, the numbered copy of the query is the final result.
                return tablename;
            }

            //没有分组
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.GroupbyString))
            {
                return tablename;
            }

            /*****************************对报表增加分组汇总功能START****************/

            //检查表单字段是否允许分组
            CheckIsAllowGroupSummary(filter);

            // CheckIsAllowGroupSummary, just above, throws before any further SQL runs if a
            // summary row is not among the selected columns. Group names are upper-cased so they
            // compare equal to the upper-cased column names read below.
            List<string> groupFields = new List<string>(filter.GroupbyString.ToUpperInvariant().Split(','));//用户选择的分组列

            //没有汇总列
            if (filter.SummaryFields == null || filter.SummaryFields.Count <= 0)
            {
                // Grouping without any summary field leaves the plain numbered table as the
                // result.
                return tablename;
            }

            var summaryFields = filter.SummaryFields;

            // 获取sql所有字段
            string sqlstr = string.Format("SELECT Top 1 * FROM {0}", tablename);
            // A single row is read only to learn the column names. An empty table returns early,
            // so no rollup is built for an empty result.
            DataTable moneys = new SQLScriptService().GetTableBySQL(ctx, sqlstr);
            if (moneys.Rows.Count == 0)
            {
                return tablename;
            }

            List<string> listHasDataFieldKeys = new List<string>();
            if (moneys.Columns.Count > 0)
            {
                foreach (DataColumn item in moneys.Columns)
                {
                    listHasDataFieldKeys.Add(item.ColumnName.ToUpperInvariant());
                }
            }

            //分组操作之后，非选择的分组及汇总的其他列数据
            listHasDataFieldKeys.RemoveAll((string o) => groupFields.Contains(o));
            // What remains after removing group, summary and FIDENTITYID columns are the
            // detail-only columns, which carry values in detail rows and NULL in subtotal rows.
            List<string> summaryFieldKeys = summaryFields.Select(o => o.Key.ToUpperInvariant()).ToList();
            listHasDataFieldKeys.RemoveAll((string o) => summaryFieldKeys.Contains(o));

            //由于表SQL固定生成一个FIDENTITYID字段，导致重复了
            listHasDataFieldKeys.RemoveAll((string o) => o == "FIDENTITYID");

            // For summary keys FAmt and FQty this yields "A.FAMT,A.FQTY".
            string groupColumAHave = summaryFields.Aggregate(string.Empty, (string current, SummaryField f) => current + "A." + f.Key.ToUpperInvariant() + ",").Trim(new char[]
            {
            ','
            });
            string temp = GetSummaryColumsSQL(summaryFields);

            //申请一个存放汇总数据和明细的虚拟表
            string tmpTableDetailAndSummaryData = TemporaryTableUtil.CreateTemporaryTableName(ctx);
            //申请一张临时汇总数据表
            string tmpSummaryTable = TemporaryTableUtil.CreateTemporaryTableName(ctx);
            // tmpTableDetailAndSummaryData holds detail and rollup rows together. tmpSummaryTable
            // is the renumbered copy handed back to the caller.
            string strTemporarySql = this.GetGroupSummarySQL(ctx, filter, tablename, 
                tmpTableDetailAndSummaryData, tmpSummaryTable, temp, groupColumAHave, listHasDataFieldKeys);
            List<string> lstExcuteSql = new List<string>();
            lstExcuteSql.Add(strTemporarySql);
            // 为FIDENTITYID加索引
            string strFidentityLibrarySql = this.GetIdentityFieldIndexSQL(tmpSummaryTable);
            // The final SELECT INTO and the index creation run in this order, because the index
            // needs the table to exist.
            lstExcuteSql.Add(strFidentityLibrarySql);
            //一次性执行创建临时汇总数据表
            DBUtils.ExecuteBatchWithTime(ctx, lstExcuteSql, 1, 180);
            // The source table and the intermediate table are dropped, so only the returned
            // tmpSummaryTable remains for the caller.
            HashSet<string> hashTmpTableName = new HashSet<string>();
            hashTmpTableName.Add(tablename);
            hashTmpTableName.Add(tmpTableDetailAndSummaryData);
            TemporaryTableUtil.DropTable(ctx, hashTmpTableName);
            return tmpSummaryTable;
            /*****************************对报表增加分组汇总功能END****************/
        }

        /// <summary>
        /// 创建查询临时表格语句
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="tablename">主数据的表名</param>
        /// <param name="tmpTableDetailAndSummaryData">明细和汇总数据存放的临时表</param>
        /// <param name="tmpSummaryTable">汇总数据的临时表</param>
        /// <param name="tempSummaryCloumnsSQL">汇总列语句</param>
        /// <param name="summaryColumnsA">汇总信息</param>
        /// <returns></returns>
        private string GetGroupSummarySQL(Context ctx, FilterParameter filter, string tablename, string tmpTableDetailAndSummaryData, string tmpSummaryTable, string tempSummaryCloumnsSQL, string summaryColumnsA, List<string> noSummaryAndGroupColumns)
        {
            //基础数据表
            string sourceBaseSQL = string.Format("FROM {0} A", tablename);

            //产生分组语句
            string groupBy = filter.GroupbyString.ToUpperInvariant().Trim(new char[] { ','});
            // For groupBy "FDEPT,FYEAR", the rollup returns one row per department and year, a
            // subtotal per department with FYEAR NULL, and a grand total with both NULL. Leading
            // and trailing commas in GroupbyString are trimmed first.
            string temGroupAfterSummaryAllSQL = string.Format("SELECT {0},{1} FROM {2} GROUP BY {3} WITH ROLLUP", GetFormatGroupString(groupBy), tempSummaryCloumnsSQL, tablename, groupBy);

            string goupColumnsA;
            string orderBy;
            // Produces the A.-prefixed group column list and the ORDER BY text used for the final
            // numbering.
            GetGroupTableCloumns(groupBy,out goupColumnsA,out orderBy);

            #region 拼接组装临时的数据和汇总数据
            // This call executes straight away and creates tmpTableDetailAndSummaryData. The
            // returned statement, which reads that table, must only run after it.
            CreateDetailAndSummaryTempTable(ctx, goupColumnsA, summaryColumnsA, temGroupAfterSummaryAllSQL, sourceBaseSQL,
                tmpTableDetailAndSummaryData, noSummaryAndGroupColumns);
            //重中 按关键列(FIDENTITYID) 排序一下
            string order = string.Format("ROW_NUMBER() OVER(ORDER BY {0}) {1}", orderBy, "FIDENTITYID");
            //创建临时的汇总信息表
            string strSumary = string.Format("SELECT C.*,{0} INTO {1} \r\nFROM\r\n(\r\n    SELECT A.* FROM {2} A\r\n) C\r\nORDER BY {3} ", order, tmpSummaryTable, tmpTableDetailAndSummaryData, orderBy);
            strSumary = DbQueryUtils.OptimizeSelectSQL(ctx, strSumary, true);
            #endregion

            // The returned statement renumbers rows by orderBy, so FIDENTITYID in the result
            // follows the grouped order rather than the original row order.
            return strSumary;
        }

        /// <summary>
        /// 将数据、汇总、分组合并到一起，并且生成汇总数据单独插入那一行
        /// </summary>
        /// <param name="summarySql">拿到分组并且汇总之后的数据- 带rollup 后面会处理小计带排序功能</param>
        /// <param name="fromSql"></param>
        private void CreateDetailAndSummaryTempTable(Context ctx, string goupColumnsA, string summaryColumnsA, string summarySql, string fromSql,
            string tmpTableDetailAndSummaryData, List<string> noSummaryAndGroupColumns)
        {
            // Combines two branches with UNION ALL. Detail rows carry FGROUPLEVEL 0 and FGROUPING
            // -1, which no rollup row can have. Rollup rows carry NULL in detail columns and in
            // FIDENTITYID2. UNION ALL matches columns by position, so both lists come from the
            // same column list in the same order.
            string strTemporarySql = string.Empty;
            // With a detail column FNAME this gives "A.FNAME,FIDENTITYID AS FIDENTITYID2,A.FAMT".
            // The summary side gives " NULL FNAME, NULL FIDENTITYID2,A.FAMT".
            string detail = this.GetSourceTableCloumns(noSummaryAndGroupColumns, 0) + "," + summaryColumnsA;
            string summaryColumsSql = this.GetSourceTableCloumns(noSummaryAndGroupColumns, 1) + "," + summaryColumnsA;
            // 先拿到明细数据
            strTemporarySql = string.Format("SELECT A.* INTO {0} \r\nFROM\r\n(\r\n    SELECT {1},{2},0 AS {3},-1 AS {4} {5}\r\n    UNION ALL\r\n    SELECT {1},{6},{3},{4} \r\n    FROM \r\n    (\r\n        {7}\r\n    ) A\r\n) A \r\nORDER BY A.{8}2\r\n",
                                               tmpTableDetailAndSummaryData, goupColumnsA, detail, "FGROUPLEVEL", "FGROUPING", fromSql, summaryColumsSql, summarySql, "FIDENTITYID");

            List<string> lstExcuteSql = new List<string>();
            lstExcuteSql.Add(strTemporarySql);
            DBUtils.ExecuteBatchWithTime(ctx, lstExcuteSql, 1, 180);
        }

        /// <summary>
        /// 拿到汇总列
        /// </summary>
        /// <param name="summaryFields"></param>
        /// <returns></returns>
        private string GetSummaryColumsSQL(List<SummaryField> summaryFields)
        {
            //由以下字段产生 Count(*) as BBB,sum(AAABDA) as AAA,Avg(FFS) as FFS
            StringBuilder sumaryColumnsSql = new StringBuilder();
            // Each aggregate is aliased to its field key so the summary columns line up by name
            // with the detail columns. A summary type not listed here adds nothing.
            foreach (var field in summaryFields)
            {
                // COUNT counts rows in the group and ignores the field's own values.
                switch (field.SummaryType)
                {
                    case Enu_SummaryType.COUNT://记录数
                        sumaryColumnsSql.AppendFormat("Count(*) AS {0}", field.Key);
                        sumaryColumnsSql.Append(",");
                        break;
                    case Enu_SummaryType.SUM://求和
                        sumaryColumnsSql.AppendFormat("SUM({0}) AS {0}", field.Key);
                        sumaryColumnsSql.Append(",");
                        break;
                    case Enu_SummaryType.MAX://最大值
                        sumaryColumnsSql.AppendFormat("MAX({0}) AS {0}", field.Key);
                        sumaryColumnsSql.Append(",");
                        break;
                    case Enu_SummaryType.MIN://最小值
                        sumaryColumnsSql.AppendFormat("MIN({0}) AS {0}", field.Key);
                        sumaryColumnsSql.Append(",");
                        break;
                    case Enu_SummaryType.AVERAGE://平均值
                        // The average is rounded to 10 decimal places.
                        sumaryColumnsSql.AppendFormat("ROUND(AVG({0}),10) AS {0}", field.Key);
                        sumaryColumnsSql.Append(",");
                        break;
                }
            }

            // Removes the comma left after the last expression.
            return sumaryColumnsSql.ToString().Trim(new char[] { ','});
        }

        /// <summary>
        /// 拿到带有组产生的数据
        /// </summary>
        /// <param name="groupString"></param>
        /// <returns></returns>
        private string GetFormatGroupString(string groupString)
        {
            // For "FDEPT,FYEAR" this appends ROW_NUMBER()OVER(PARTITION BY FDEPT ORDER BY FDEPT)
            // AS FGROUPLEVEL and GROUPING(FYEAR) AS FGROUPING. FGROUPING is 1 on rollup rows where
            // the last group column was rolled up. With a single column, both expressions use that
            // one column.
            string[] arrGroupColumn = groupString.Split(new char[] { ','});
            groupString = string.Format(
                "{0},ROW_NUMBER()OVER(PARTITION BY {1} ORDER BY {1} ) AS {2},GROUPING({3}) AS {4}",
                groupString,
                arrGroupColumn[0],
                "FGROUPLEVEL",
                arrGroupColumn[arrGroupColumn.Length - 1],
                "FGROUPING");
            return groupString;
        }

        private void GetGroupTableCloumns(string groupString,out string goupColumnsA,out string orderBy)
        {
            // For "FDEPT,FYEAR", orderBy becomes "CASE WHEN FDEPT IS NULL THEN 1 ELSE 0
            // END,FDEPT,CASE WHEN FYEAR IS NULL THEN 1 ELSE 0 END,FYEAR,FGROUPLEVEL,FIDENTITYID2
            // ".
            StringBuilder gsbA = new StringBuilder();
            StringBuilder sbOrder = new StringBuilder();
            string[] arrGroupColumn = groupString.Split(new char[] { ','});
            foreach (string column in arrGroupColumn)
            {
                gsbA.AppendFormat("A.{0},", column);
                // Ranking NULL after non-NULL puts each subtotal row, whose rolled-up column is
                // NULL, after the rows it sums.
                sbOrder.AppendFormat("CASE WHEN {0} IS NULL THEN 1 ELSE 0 END,{0},", column);
            }
            goupColumnsA = gsbA.ToString().Trim(new char[] { ','});
            // Within one group, detail rows (FGROUPLEVEL 0) come first and keep their original
            // order through FIDENTITYID2.
            sbOrder.AppendFormat("{0},{1}2 ", "FGROUPLEVEL", "FIDENTITYID");
            orderBy = sbOrder.ToString();
        }

        /// <summary>
        /// 取原始数据临时需要字段 中不区分类型
        /// </summary>
        /// <param name="listNoSummaryAndGroupColumns"></param>
        /// <returns></returns>
        private string GetSourceTableCloumns(List<string> listNoSummaryAndGroupColumns, int type = 0)
        {
            // Type 0 yields column references from alias A. Type 1 yields NULL placeholders
            // aliased to the same names, for the rollup branch.
            StringBuilder sb = new StringBuilder();
            string st = "A.";
            if (type == 1)
            {
                st = " NULL ";
            }

            // An empty list still returns the identity column, so the result is never empty.
            if (listNoSummaryAndGroupColumns.Count == 0)
            {
                return this.AddIdentityFieldName(sb, st, type);
            }

            // Columns keep list order, which both UNION ALL branches depend on.
            foreach (string sColumn in listNoSummaryAndGroupColumns)
            {
                sb.AppendFormat("{0},", st + sColumn);
            }

            return AddIdentityFieldName(sb, st, type);
        }

        /// <summary>
        /// FIDENTITYID作为默认字段增加
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="st"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private string AddIdentityFieldName(StringBuilder sb, string st, int type = 0)
        {
            // The identity entry always comes last and is named FIDENTITYID2 in both forms.
            if (type == 1)
            {
                sb.AppendFormat("{0}FIDENTITYID2,", st); //加入唯一关键字
            }
            else
            {
                // st is not used by this format string; the original FIDENTITYID is copied under
                // the new name.
                sb.AppendFormat("FIDENTITYID AS FIDENTITYID2,", st); //加入唯一关键字
            }

            // Drops the trailing comma appended with the last entry.
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }

        /// <summary>
        /// 为FIDENTITYID 增加索引
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected virtual string GetIdentityFieldIndexSQL(string tableName)
        {
            // Names longer than 13 characters are cut to 13. The cut name is used in the existence
            // check, the ON clause and, with hyphens removed, the index name.
            if (tableName.Length > 13)
            {
                tableName = tableName.Substring(0, 13);
            }

            string tmp = tableName.Replace("-", "");
            return string.Format("IF Exists(SELECT 1 FROM KSQL_USERTABLES WHERE KSQL_TABNAME = ucase('{1}'))  CREATE  INDEX IDX_{0} ON {1}({2}) ", tmp, tableName, "FIDENTITYID");
        }

        /// <summary>
        /// 检查汇总的分组字段表单设置是否允许
        /// </summary>
        /// <param name="filter"></param>
        private void CheckIsAllowGroupSummary(FilterParameter filter)
        {
            // Collects the caption of each SummaryRows entry whose key, compared upper-cased, is
            // not among the ColumnInfo keys. If any are found, one KDException lists them
            // comma-joined.
            var lstFilterKeys = filter.ColumnInfo.Select(
            p => p.Key.ToUpperInvariant()).ToList();

            //检查报表的字段是否允许分组在设置的字段下拉列表中
            StringBuilder sbTemp = new StringBuilder();
            foreach (Kingdee.BOS.Core.CommonFilter.SummaryField summary in filter.SummaryRows)
            {
                if (!lstFilterKeys.Contains(summary.Key.ToUpperInvariant()))
                {
                    sbTemp.Append(summary.Caption.ToString()).Append(",");
                }
            }

            var temp = sbTemp.ToString();
            if (!string.IsNullOrWhiteSpace(temp))
            {
                var msg = string.Format(ResManager.LoadKDString("请先在显示隐藏列中勾选'{0}'，才能将'{0}'用于分组汇总！", "002023000003193", SubSystemType.BOS), temp.Trim(new char[] { ','}));
                throw new KDException("不允许操作", msg);
            }
        }

        #region 取特定SQL的转换

        /// <summary>
        /// 从keyWord的ValueType转为System.Data.DbType类型
        /// </summary>
        /// <param name="keyWordValueType">keyWord的ValueType</param>
        /// <param name="defaultvalue">需要通过参数传入'参数的类型'、'参数默认值'，这个参数上层不关心，只是传递，函数内部做赋值，避免自己量量转换</param>
        /// <returns></returns>
        private DbType ParseFromKeyWordValueType(Context ctx, long keyWordValueType, ref object defaultvalue)
        {
            // Only null triggers a default value; an empty string still goes through the
            // conversion for its type.
            switch (keyWordValueType)
            {
                // STRING, NUMBER and INT leave a non-null value untouched, so a string "12" is
                // passed as text under a Decimal or Int32 type.
                case (long)Enu_RptKeyWordValueType.STRING:
                    {
                        if (defaultvalue == null)
                        {
                            defaultvalue = "";
                        }
                        return DbType.String;
                    }
                case (long)Enu_RptKeyWordValueType.NUMBER:
                    {
                        if (defaultvalue == null)
                        {
                            defaultvalue = 0;
                        }
                        return DbType.Decimal;
                    }
                case (long)Enu_RptKeyWordValueType.INT:
                    {
                        if (defaultvalue == null)
                        {
                            defaultvalue = 0;
                        }
                        return DbType.Int32;
                    }
                case (long)Enu_RptKeyWordValueType.DATE:
                    {
                        // DATE keeps only the date part, DATETIME the full value and TIME only the
                        // time of day. A null value takes the server's current system time through
                        // ITimeService.
                        if (defaultvalue != null)
                        {
                            defaultvalue = Convert.ToDateTime(defaultvalue).Date;
                        }
                        else
                        {
                            defaultvalue = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx).Date;
                        }

                        return DbType.Date;
                    }
                case (long)Enu_RptKeyWordValueType.DATETIME:
                    {
                        if (defaultvalue != null)
                        {
                            defaultvalue = Convert.ToDateTime(defaultvalue);
                        }
                        else
                        {
                            defaultvalue = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
                        }

                        return DbType.DateTime;
                    }
                case (long)Enu_RptKeyWordValueType.TIME:
                    {
                        if (defaultvalue != null)
                        {
                            defaultvalue = Convert.ToDateTime(defaultvalue).TimeOfDay;
                        }
                        else
                        {
                            defaultvalue = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx).TimeOfDay;
                        }

                        return DbType.Time;
                    }
                default:
                    {
                        // Any unrecognised type replaces even a supplied value with "" and is sent
                        // as a string.
                        defaultvalue = "";
                        break;
                    }
            }

            return DbType.String;
        }

        /// <summary>
        /// 取特殊变量的值
        /// </summary>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        private string GetSpecialWordValue(Context ctx, string filterValue)
        {
            // Replaces every case-sensitive "CurrentDate" with the server's current date as a
            // culture-dependent short date string. For example, "CurrentDate 08:00" becomes
            // today's date followed by " 08:00", ready for DateTime.Parse in the same culture.
            if (filterValue.Contains("CurrentDate"))
            {
                TimeService timeService = new TimeService();
                var curDate = timeService.GetSystemDateTime(ctx).ToShortDateString();
                return filterValue.Replace("CurrentDate", curDate);
            }

            return filterValue;
        }

        #endregion


        /// <summary>
        /// 取内置变量的实际值
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetSysValue(Context ctx, RptKeyWordField item)
        {
            // Names are matched exactly, including case and underscores. Any other name gives "",
            // which the caller inlines as empty text.
            switch (item.KeyWord)
            {
                case "_CurrentUserId_":
                    return ctx.UserId.ToString();
                case "_CurrentOrgUnitId_":
                    return ctx.CurrentOrganizationInfo.ID.ToString();
                case "_CurrentUserOrgIds_":
                    string orgIds = "";
                    // The organisation ids are joined without quotes, such as 100,101, which can
                    // be inlined into an IN (...) list. A user with no organisations gets "".
                    List<long> orgList = ServiceHelper.GetService<IPermissionService>().GetUserOrg(ctx).Select(org=>org.Id).ToList();
                    if (orgList.Any())
                    {
                        orgIds = string.Join(",", orgList);
                    }
                    return orgIds;
                case "_LCID_":
                    return ctx.UserLocale.LCID.ToString();
                default:
                    return "";
            }
        }

    }
}
