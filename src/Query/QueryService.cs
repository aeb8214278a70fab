/*
 * Turns query parameters into SQL over form metadata, runs it, and returns rows as dynamic objects
 * or a DataTable. GetQueryInfo resolves the QueryInfo, either from the BusinessInfo the caller
 * passes or by loading metadata by FormId. GetQueryObject then runs it through a QueryBuilder.
 * Quick lookup takes one of two paths: fixed number/name matching, or field lists read from
 * LookupConfig. Both paths build a TOP-n statement, can restrict it to master rows for
 * single-organization queries, and run it through RetutnQuickData, which may serve the result from
 * a cache keyed on the SQL and parameters. The quick-lookup methods change the passed parameter
 * object as they go (filter text, select items, and the LookUpField entry they remove), so callers
 * that query twice must restore it in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Kingdee.BOS.JSON;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.EnvironmentDetect;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Base.BasedataController;
using Kingdee.BOS.Core.Base.BasedataController.Args;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.SQL;
using Kingdee.BOS.Util;
using Context = Kingdee.BOS.Context;
using Kingdee.BOS.Orm.Drivers;


namespace Kingdee.BOS.App.Core.Query
{
	/// <summary>
	/// 查询服务类
	/// </summary>
	public class QueryService : IQueryService
	{
		/// <summary>
		/// Value of Field.DatabaseType for non-Unicode string columns; keyword parameters for such
		/// fields are bound as AnsiString instead of String.
		/// </summary>
		private const int NonUnicodeStringDbType = 167;

		public QueryObject GetQueryObject(Context ctx, QueryBuilderParemeter para)
		{
			QueryInfo queryInfo = this.GetQueryInfo(ctx, para);
			// The QueryInfo is resolved, and metadata may be loaded, before this check, so a
			// missing select list still costs a metadata load before throwing.
			if ((para.SelectItems == null) || (para.SelectItems.Count == 0))
			{
				throw new ArgumentNullException("QueryBuilderParemeter.SelectItems");
			}
			QueryBuilder builder = new QueryBuilder(ctx, queryInfo, para);
			//取出LookUpField
			if (para.CustomParams != null && para.CustomParams.ContainsKey("LookUpField"))
			{
				var lookupField = para.CustomParams["LookUpField"] as ILookUpField;
				// The entry is removed so the hook runs once and is not passed on to later
				// builders that reuse the same CustomParams.
				para.CustomParams.Remove("LookUpField");
				if (lookupField != null)
				{
					BeforeCtrlSetItemValueByNumberArgs loadArgs = new BeforeCtrlSetItemValueByNumberArgs();
					loadArgs.FilterClauseString = builder.FilterClauseString;
					loadArgs.SelectTables = builder.GetSelectTables();
					loadArgs.UsedFieldKeys = builder.GetUsedFieldKeys();
					loadArgs.DicTableAlias = builder.GetDicTableAlias();
					loadArgs.Context = ctx;
					lookupField.BeforeSetItemValueByNumber(loadArgs);
					// The hook sees the builder's tables, used field keys and alias map, and only
					// its edited filter text is written back before the SQL is built.
					builder.FilterClauseString = loadArgs.FilterClauseString;
				}
			}
			return builder.BuilderQuery();
		}

		public DynamicObjectCollection GetQuickLookupList(Context ctx, QuickLookupParemeter para, List<SqlParam> paramList = null)
		{
			var queryInfo = this.GetQueryInfo(ctx, para);
			// By operator precedence this reads: no config, or (no GlobalParamEnabled and no
			// selectFieldKey). Only then is the fixed number/name search used; any other config
			// goes to the configured field list.
			if (para.LookupConfig == null || para.LookupConfig.Get("GlobalParamEnabled") == null
			    && ObjectUtils.IsNullOrEmptyOrWhiteSpace(para.LookupConfig.Get("selectFieldKey")))
			{
				return this.GetQuickLookupListByFixedTwo(ctx, queryInfo, para, paramList);//编码或名称开头模糊匹配
			}
			else
			{
				return this.GetQuickLookupListByConfig(ctx, queryInfo, para, paramList);//配置为准
			}
		}

		/// <summary>
		/// Returns "N" (Unicode) for a missing field or any type other than NonUnicodeStringDbType,
		/// and "" only for that type; callers map "N" to KDDbType.String and anything else to
		/// AnsiString.
		/// </summary>
		private string GetDataBaseTypePrefix(Field field)
		{
			if (field == null)
			{
				return "N";
			}
			if(field.DatabaseType!=NonUnicodeStringDbType)
			{
				return "N";
			}
			return "";
		}

		/// <summary>
		/// Searches by number first, then fills the remaining rows with a second query on name that
		/// excludes number matches. Returns null when the form has neither a name nor a number
		/// field key.
		/// </summary>
		private DynamicObjectCollection GetQuickLookupListByFixedTwo(Context ctx, QueryInfo queryInfo, QuickLookupParemeter para, List<SqlParam> paramList = null)
		{
			string filter = string.Empty;//过滤条件

			Form form = queryInfo.Businessinfo.GetForm();

			string masterOrPk = form.PkFieldName;
			string name = form.NameFieldKey;
			string number = form.NumberFieldKey;

			string orderby = masterOrPk;//排序字段

			// Saved before the first query appends its LIKE clause to para.FilterClauseWihtKey, so
			// the second query can start again from the caller's filter.
			var filterNormal = para.FilterClauseWihtKey;

			bool searchNumber;
			var nameFilter = name;
			var kw = para.KeyWord;
			// Outside Oracle, and only when the IgnoreOracleNLSCOMP setting is on, the name
			// comparison is made case-insensitive by upper-casing both the column and the name
			// keyword; the number keyword keeps its original case.
			if (ctx.DatabaseType != DatabaseType.Oracle && ctx.DatabaseType != DatabaseType.OceanBase_Oracle && KDConfiguration.Current.IgnoreOracleNLSCOMP)
			{
				nameFilter = $"upper({nameFilter})";
				kw = kw.ToUpperInvariant();
			}
			if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(number))
			{
				return default(DynamicObjectCollection);
			}

			// The keyword is bound to LIKE exactly as given, so any wildcard characters must
			// already be in KeyWord.
			var nameDbPrefix = GetDataBaseTypePrefix(queryInfo.Businessinfo.GetField(name));
			var numberDbPrefix = GetDataBaseTypePrefix(queryInfo.Businessinfo.GetField(number));
			if (!string.IsNullOrWhiteSpace(para.KeyWord))
			{
				//关键字作为参数传入，避免sql注入；放在最前，缓存键只取参数的前1000个字符
				paramList = paramList ?? new List<SqlParam>();
				// Both keywords go to the front of the list so they fall inside the first 1000
				// characters of parameter text that RetutnQuickData keeps in its cache key.
				// Example: a name field of the non-Unicode type gets @FNameKeyWord as AnsiString.
				paramList.InsertRange(0, new[] { new SqlParam("@FNameKeyWord", nameDbPrefix == "N" ? KDDbType.String : KDDbType.AnsiString, kw),
					new SqlParam("@FNumberKeyWord", numberDbPrefix == "N" ? KDDbType.String : KDDbType.AnsiString, para.KeyWord) });
			}

			// The branch order decides the first query. Name only gives a name search whose rows
			// carry a blank FNumber column (searchNumber true). Equal keys, number only, or
			// distinct name and number each give a number search.
			if (string.IsNullOrWhiteSpace(number))
			{
				//只有一个名称
				para.SelectItems.Add(new SelectorItemInfo(name));
				filter = $"( {nameFilter} Like @FNameKeyWord)";
				orderby = name;
				searchNumber = true;
			}
			else if (StringUtils.EqualsIgnoreCase(number, name))
			{
				//只有一个编码
				para.SelectItems.Add(new SelectorItemInfo(name));
				// Here name and number are the same key (compared case-insensitively), so
				// filtering on name with the number keyword is a number search.
				filter = $"( {name} Like @FNumberKeyWord)";
				orderby = number;
				searchNumber = false;
			}
			else if (string.IsNullOrWhiteSpace(name))
			{
				//只有一个编码
				para.SelectItems.Add(new SelectorItemInfo(number));
				filter = $"( {number} Like @FNumberKeyWord)";
				orderby = number;
				searchNumber = false;
			}
			else
			{
				para.SelectItems.Add(new SelectorItemInfo(number));
				para.SelectItems.Add(new SelectorItemInfo(name));
				filter = $"( {number} Like @FNumberKeyWord)";
				searchNumber = false;
				orderby = number;
			}
			// The primary key is added only when it isn't already one of the selected name or
			// number keys, so the select list gets no duplicate column.
			if (!StringUtils.EqualsIgnoreCase(masterOrPk, name) && !StringUtils.EqualsIgnoreCase(masterOrPk, number))
			{
				para.SelectItems.Add(new SelectorItemInfo(masterOrPk));
			}
			// A caller-supplied order wins; otherwise the rows are ordered by the number, name or
			// primary key chosen above.
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(para.OrderByClauseWihtKey))
			{
				para.OrderByClauseWihtKey = orderby;
			}
			// Page size defaults to 20 rows and is also the TOP n of the first query.
			int topNum = 20;
			if (para.limit != null)
			{
				topNum = para.limit.Value;
			}
			//第二次查询使用的条件
			List<SqlParam> cloneParamList = paramList != null ? ObjectUtils.CreateCopy(paramList) as List<SqlParam> : null;
			// Copy of the caller's SqlParams, taken before the first query, and restored into
			// para.SqlParams before the second one.
			List<SqlParam> tmpSqlParams = new List<SqlParam>();
			if (para.SqlParams != null)
			{
				tmpSqlParams.AddRange(para.SqlParams);
			}
			// Kept because ExecuteQuickLookupQuery removes the LookUpField entry; it is put back
			// so the second query runs the same hook.
			object lookUpField = null;
			if (para.CustomParams != null && para.CustomParams.ContainsKey("LookUpField"))
			{
				lookUpField = para.CustomParams["LookUpField"];
			}

			//先通过编码或多个名称查询
			var first = ExecuteQuickLookupQuery(ctx, queryInfo, para, paramList, form, filter, topNum, searchNumber);

			// Rows before position start-1 are skipped. Example: start 3 with 20 rows fetched
			// keeps rows 3 to 20.
			var result = new DynamicObjectCollection(first.DynamicCollectionItemPropertyType);
			for (int i = para.start.Value - 1; i < first.Count; i++)
			{
				result.Add(first[i]);
			}
			// A full first page means no room is left for name matches, so the second query is
			// skipped.
			if (first.Count == topNum)
			{
				return result;
			}
			//当topnum还有剩余时，如果编码与名称不一样，则需再过滤一次条件为not in 才查询出来的一系列
			if (!string.IsNullOrWhiteSpace(number) && !string.IsNullOrWhiteSpace(name) && !StringUtils.EqualsIgnoreCase(number, name) && !string.IsNullOrWhiteSpace(para.KeyWord))
			{
				// Puts para back to its state before the first query, because
				// ExecuteQuickLookupQuery added its filter, merged builder parameters and removed
				// LookUpField.
				if (para.SqlParams != null)
				{
					para.SqlParams.Clear();
					para.SqlParams.AddRange(tmpSqlParams);
				}
				para.FilterClauseWihtKey = filterNormal;
				if (lookUpField != null)
				{
					para.CustomParams["LookUpField"] = lookUpField;
				}
				// Builds "( name Like @FNameKeyWord and number not like @FNumberKeyWord )" so rows
				// already found by number don't appear twice.
				var searchNumberType = $"@FNameKeyWord and {number} not like @FNumberKeyWord )";
				filter = $"( {nameFilter} Like " + searchNumberType;
				// Uses the copy taken before the first query, because the first call merged
				// builder parameters into paramList. Asks only for the rows left: with 20 per page
				// and 7 found, TOP 13.
				var second = this.ExecuteQuickLookupQuery(ctx, queryInfo, para, cloneParamList, form, filter, topNum - first.Count, searchNumber);
				for (int j = para.start.Value - 1; j < second.Count; j++)//重新计算查询出来的第二次
				{
					result.Add(second[j]);
				}
			}
			return result;
		}

		/// <summary>
		/// Appends the given filter to the caller's filter, builds the query, and assembles a TOP-n
		/// statement; the SQL text is produced here and executed by RetutnQuickData. bNotNumber
		/// adds a constant blank FNumber column and registers FNumber as a string key.
		/// </summary>
		private DynamicObjectCollection ExecuteQuickLookupQuery(Context ctx, QueryInfo queryInfo, QuickLookupParemeter para, List<SqlParam> paramList, Form form, string filter, int topNum, bool bNotNumber)
		{
			// The search filter is used only when a keyword exists; otherwise only the caller's
			// filter and the form's list filters apply.
			if (!string.IsNullOrWhiteSpace(para.KeyWord))
			{
				if (string.IsNullOrWhiteSpace(para.FilterClauseWihtKey))
				{
					para.FilterClauseWihtKey = filter;
				}
				else
				{
					para.FilterClauseWihtKey = string.Format("({0}) AND {1}", para.FilterClauseWihtKey, filter);
				}
			}
			// The form's list query filter and its fixed list filter are always ANDed in, whatever
			// the caller passed.
			if (!string.IsNullOrWhiteSpace(form.ListQueryFilter))
			{
				para.FilterClauseWihtKey = StringUtils.JoinFilterString(para.FilterClauseWihtKey, form.ListQueryFilter);
			}
			//控制列表固定条件的过滤
			if (!string.IsNullOrWhiteSpace(form.ListFixedFilter))
			{
				para.FilterClauseWihtKey = StringUtils.JoinFilterString(para.FilterClauseWihtKey, form.ListFixedFilter);
			}
			Type checkStringType;

			if (bNotNumber)
			{
				para.DynamicRegister = true;
				checkStringType = typeof(string); //编码用内存取，作为string会忽略编码中字母前的0 
				if (ObjectUtils.IsNullOrEmpty(para.DynamicRegisterKeys))
				{
					para.DynamicRegisterKeys = new Dictionary<string, Type>();
				}
				// Dictionary.Add throws if FNumber is already registered on this para, so a para
				// can go through this branch only once.
				para.DynamicRegisterKeys.Add("FNumber", checkStringType);
			}


			var builder = new QueryBuilder(ctx, queryInfo, para);
			//取出LookUpField
			if (para.CustomParams != null && para.CustomParams.ContainsKey("LookUpField"))
			{
				var lookupField = para.CustomParams["LookUpField"] as ILookUpField;
				// Removes the hook entry, as GetQueryObject does, so later builders on the same
				// CustomParams don't run it again.
				para.CustomParams.Remove("LookUpField");
				if (lookupField != null)
				{
					BeforeGetLookUpDataArgs loadArgs = new BeforeGetLookUpDataArgs();
					loadArgs.FilterClauseString = builder.FilterClauseString;
					loadArgs.SelectTables = builder.GetSelectTables();
					loadArgs.UsedFieldKeys = builder.GetUsedFieldKeys();
					loadArgs.DicTableAlias = builder.GetDicTableAlias();
					lookupField.BeforeGetLookUpData(loadArgs);
					builder.FilterClauseString = loadArgs.FilterClauseString;
				}
			}
			var oQuery = builder.BuilderQuery();

			if (paramList == null)
			{
				paramList = new List<SqlParam>();
			}
			// Parameters produced by the builder are merged into the list after the caller's and
			// the keyword parameters, which keeps the keywords first for the cache key.
			ListUtils.AddSqlParams(paramList, builder.SqlParams);

			StringBuilder sb = new StringBuilder();

			// The constant column gives name-only forms an FNumber value in every row, matching
			// the string type registered above.
			if (bNotNumber)
			{
				const string notNumberName = @"' ' as FNumber";
				sb.Append(" SELECT ").AppendFormat(" Top {0} ", topNum.ToString()).Append(notNumberName).Append(",").Append(oQuery.SQLSelect);

			}
			else
			{
				sb.Append(" SELECT ").AppendFormat(" Top {0} ", topNum.ToString()).Append(oQuery.SQLSelect);
			}
			StringBuilder wfP = new StringBuilder();
			wfP.Append(" FROM ").Append(oQuery.SQLFrom);
			if (!string.IsNullOrWhiteSpace(oQuery.SQLWhere))
			{
				wfP.Append(" WHERE ").Append(oQuery.SQLWhere);
			}
			string singleOrgQueryConddialect = "";
			// Master-only filtering applies outside the standard edition when the form has a
			// master key and the caller asked for single-org querying. It also needs zero or
			// several isolation orgs; with exactly one, the plain FROM/WHERE is used.
			if (!ctx.IsStandardEdition() && para.IsSingleForQuery && !ObjectUtils.IsNullOrEmpty(form.MasterPKFieldName))
			{
				if (ListUtils.IsEmpty(para.IsolationOrgList) || para.IsolationOrgList.Count > 1)
				{
					var em = queryInfo.Businessinfo.GetEntity(0);
					string ta = em.TableAlias;
					// Alias for the subquery of matching master ids. Example: table alias t0 gives
					// t0sfq.
					string al = ta + "sfq";
					sb.AppendLine().Append(" FROM ");
					sb.AppendLine(oQuery.SQLFrom);

					StringBuilder sbIsuSelect = new StringBuilder();
					sbIsuSelect.Append(" SELECT ");

					string defaultAdditionalFilter = "";
					// An optional extra condition supplied by the caller under
					// _RECENTSELECTBASEDATA_ is ANDed into the outer query.
					if (para.CustomParams != null && ((Dictionary<string, object>)para.CustomParams).ContainsKey("_RECENTSELECTBASEDATA_"))
					{
						defaultAdditionalFilter = ObjectUtils.GetString(para.CustomParams["_RECENTSELECTBASEDATA_"]);
					}
					// Oracle uses an EXISTS subquery unless the IsLookupSearchUseWith setting
					// forces the WITH form, which every other database uses.
					if (ctx.DatabaseType != DatabaseType.Oracle || KDConfiguration.Current.IsLookupSearchUseWith)//单组织下key+单引号拼接；mysql/sql server使用with
					{
						sbIsuSelect.AppendFormat(" DISTINCT {0}.{1} ", ta, form.MasterPKFieldName);
						sbIsuSelect.AppendLine().Append(wfP.ToString());
						// The CTE holds the distinct master ids of rows matching the full search
						// filter; the WITH text is kept apart and put in front of the final SQL by
						// RetutnQuickData.
						singleOrgQueryConddialect = string.Format("WITH {0} AS ({1})", al, TransUtil.Translate(sbIsuSelect.ToString(), (int)ctx.DatabaseType));

						// Joining the row's own primary key to a matching master id returns the
						// master rows even when a non-master row is what matched.
						sb.AppendLine($"{" INNER JOIN "}{al}{" ON "}{ta}.{ form.PkFieldName}={al}.{form.MasterPKFieldName} ");
						// The outer WHERE holds only the builder's show/used-for-lookup condition
						// and the extra filter. The search filter stays inside the CTE, so the
						// leading " AND " (5 characters) is stripped.
						var where = builder.BuildSQLIsShowUsedForLook(" AND ");
						if (where.StartsWith(" AND "))
						{
							where = where.Remove(0, 5);
						}
						if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(defaultAdditionalFilter))
						{
							where = ObjectUtils.IsNullOrEmptyOrWhiteSpace(where) ? defaultAdditionalFilter : where + " AND " + defaultAdditionalFilter;
						}
						if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(where))
						{
							sb.Append(" WHERE ");
							sb.AppendLine(where);
						}
					}
					else//oracle使用exists
					{
						// The Oracle form needs no CTE: it keeps rows that are their own master
						// and whose master id appears among the matching rows.
						sbIsuSelect.AppendFormat(" {0}.{1} ", ta, form.MasterPKFieldName);
						sbIsuSelect.AppendLine().Append(wfP.ToString());
						var exp = $"{ta}.{form.PkFieldName}={ta}.{form.MasterPKFieldName} {(ObjectUtils.IsNullOrEmptyOrWhiteSpace(defaultAdditionalFilter) ? "" : " AND " + defaultAdditionalFilter)} {" AND EXISTS(SELECT 1 FROM ("}{sbIsuSelect.ToString()}{") "}{al}{" WHERE "}{$"{ta}.{ form.MasterPKFieldName}={al}.{form.MasterPKFieldName})"}";
						sb.Append(" WHERE ");
						sb.AppendLine(exp);
					}
				}
				else
				{
					// With exactly one isolation org the plain FROM/WHERE is kept, so no master
					// restriction is added.
					sb.Append(wfP.ToString());
				}
			}
			else
			{
				sb.Append(wfP.ToString());

			}
			if (!string.IsNullOrWhiteSpace(oQuery.SQLGroupBy))
			{
				sb.Append(" GROUP BY ").Append(oQuery.SQLGroupBy);
			}
			if (!string.IsNullOrWhiteSpace(oQuery.SQLOrderBy))
			{
				sb.Append(" ORDER BY ").Append(oQuery.SQLOrderBy);
			}
			// Caching is off for forms with history entities, and whenever the caller sets
			// StopCache.
			bool useCache = this.QuickDataCanUseCache(queryInfo);
			if (para.StopCache)
			{
				useCache = false;
			}
			return this.RetutnQuickData(ctx, para, paramList, oQuery, sb, useCache, singleOrgQueryConddialect);
		}
		private DynamicObjectCollection RetutnQuickData(Context ctx, QuickLookupParemeter para, List<SqlParam> paramList, QueryObject oQuery, StringBuilder sb, bool useCache, string singleOrgQueryConddialect="")
		{
			string sql = DbQueryUtils.OptimizeSelectSQL(ctx, sb.ToString(), para.IsParallelQeury);
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(singleOrgQueryConddialect))
			{
				sql = $@"/*dialect*/{singleOrgQueryConddialect} {TransUtil.Translate(sql, (int)ctx.DatabaseType)}";
			}
			string cachekey = string.Empty;
			if (useCache)
			{
				// The cache key is the final SQL plus each parameter serialized to JSON with a
				// leading "_".
				StringBuilder cachePm = new StringBuilder();
				if (paramList != null && paramList.Count > 0)
				{
					foreach (var item in paramList)
					{
						cachePm.Append("_").Append(JsonUtil.Serialize(item, true));
					}
					// Only the first 1000 characters of parameter text count. Example: three
					// parameters of 400 characters each give 1200, cut to 1000, so a difference
					// only in the last 200 characters maps to the same key.
					if (cachePm.Length > 1000)
					{
						cachePm.Remove(1000, cachePm.Length - 1000);
					}
				}
				cachekey = sql + cachePm;
				//使用缓存
				var cacheResult = CacheUtil.GetRCache(ctx.DBId + para.FormId, "BOS_QuickBaseDataCache", cachekey);
				// A hit returns the cached collection itself without running SQL; entries are
				// scoped by database id plus form id.
				if (cacheResult != null)
				{
					return (DynamicObjectCollection)cacheResult;
				}
			}
			// A null parameter list runs the SQL with no parameters; otherwise the list is bound
			// in order.
			DynamicObjectCollection first;
			if (paramList == null)
			{
				first = DBUtils.ExecuteDynamicObject(ctx, sql, oQuery.DynamicObjectType);
			}
			else
			{
				first = DBUtils.ExecuteDynamicObject(ctx, sql, oQuery.DynamicObjectType, null, CommandType.Text, paramList.ToArray());
			}
			// Every fresh result is stored under the same key, including an empty collection.
			if (useCache)
			{
				CacheUtil.SetRCache(ctx.DBId + para.FormId, "BOS_QuickBaseDataCache", cachekey, first);
			}
			return first;
		}

		/// <summary>
		/// Searches every field named in TakePartSearchFlds with OR'd LIKE clauses and selects the
		/// FieldList columns; there is no second pass. Throws if para, FieldList or
		/// TakePartSearchFlds is missing.
		/// </summary>
		private DynamicObjectCollection GetQuickLookupListByConfig(Context ctx, QueryInfo queryInfo, QuickLookupParemeter para, List<SqlParam> paramList = null)
		{
			if (para == null)
			{
				throw new KDException("###", "QuickLookupParemeter.para=null");
			}
			var config = para.LookupConfig;
			var fieldList = config.Get("FieldList");
			if (fieldList == null)
			{
				throw new KDException("###", "LookupConfig.FieldList=null");
			}
			// Both values are comma-separated field keys read from LookupConfig.
			var joinSearchFields = config.Get("TakePartSearchFlds");
			if (joinSearchFields == null)
			{
				throw new KDException("###", "LookupConfig.TakePartSearchFlds=null");
			}
			string fl = fieldList.ToString();
			string searchFlds = joinSearchFields.ToString();
			var sflds = searchFlds.Split(',');
			if (sflds == null || sflds.Length == 0)
			{
				throw new KDException("###", "TakePartSearchFlds=null");
			}
			Form form = queryInfo.Businessinfo.GetForm();
			//基础资料名称字段！ 
			string name = form.NameFieldKey;
			string number = form.NumberFieldKey;
			// The caller's SelectItems are replaced by FieldList, and the primary key is added
			// when FieldList lacks it (compared case-insensitively).
			para.SelectItems = SelectorItemInfo.CreateItems(fl);
			//包含主键
			var flArr = fl.Split(',');
			if (!flArr.Any(a => StringUtils.EqualsIgnoreCase(a, form.PkFieldName)))
			{
				para.SelectItems.Add(new SelectorItemInfo(form.PkFieldName));
			}

			// The default order prefers the number, then the name, then the first search field,
			// each chosen only if it is among the search fields (case-sensitive match).
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(para.OrderByClauseWihtKey))
			{
				if (!string.IsNullOrWhiteSpace(number) && sflds.Any(f => f == number))
				{
					para.OrderByClauseWihtKey = number;
				}
				else if (!string.IsNullOrWhiteSpace(name) && sflds.Any(f => f == name))
				{
					para.OrderByClauseWihtKey = name;
				}
				else
				{
					para.OrderByClauseWihtKey = sflds[0];
				}
			}
			if (!string.IsNullOrWhiteSpace(para.KeyWord))
			{
				//处理关键字转义
				bool hasEscape = false;
				var keyword = para.KeyWord;
				// Escaping runs only when the platform setting is on; hasEscape then picks the
				// escaped keyword for every field.
				if (this.IsSpecialCharQueryEnabled(ctx))
				{
					hasEscape = SpecialCharacterUtil.Escape(ctx, ref keyword);
				}
				string filterResult = "";
				//关键字作为参数传入，避免sql注入；放在最前，缓存键只取参数的前1000个字符
				paramList = paramList ?? new List<SqlParam>();
				// Each search field gets its own parameter, @FKeyWord0, @FKeyWord1 and so on,
				// inserted at the front in field order. Example: "FNumber,FName" gives "FNumber
				// Like @FKeyWord0 Or FName Like @FKeyWord1".
				int keyWordIndex = 0;
				foreach (var f in sflds)
				{
					string nameFilter = f;
					string queryKey = hasEscape ? keyword : para.KeyWord;
					// Only the form's name field is upper-cased, under the same database and
					// setting checks as the fixed search.
					if (StringUtils.EqualsIgnoreCase(f, name) && ctx.DatabaseType != DatabaseType.Oracle && ctx.DatabaseType != DatabaseType.OceanBase_Oracle && KDConfiguration.Current.IgnoreOracleNLSCOMP)
					{
						nameFilter = $"upper({nameFilter})";
						queryKey = queryKey.ToUpperInvariant();
					}

					var dataBaseTypePrefix = GetDataBaseTypePrefix(queryInfo.Businessinfo.GetField(f));
					string keyWordParam = "@FKeyWord" + keyWordIndex;
					paramList.Insert(keyWordIndex++, new SqlParam(keyWordParam, dataBaseTypePrefix == "N" ? KDDbType.String : KDDbType.AnsiString, queryKey));
					if (filterResult == "")
					{
						filterResult = string.Format($"{{0}} Like {{1}}", nameFilter, keyWordParam);
					}
					else
					{
						filterResult += string.Format($" Or {{0}} Like {{1}}", nameFilter, keyWordParam);
					}
					// When the keyword was escaped, the escape character is defined on the filter
					// built so far after each field is added.
					if (hasEscape)
					{
						filterResult = SpecialCharacterUtil.DefineEscapeChar(ctx, filterResult);
					}
				}
				// The OR list is parenthesized before being ANDed so the caller's filter applies
				// to every alternative.
				if (string.IsNullOrWhiteSpace(para.FilterClauseWihtKey))
				{
					para.FilterClauseWihtKey = filterResult;
				}
				else
				{
					para.FilterClauseWihtKey = string.Format("({0}) AND ({1})", para.FilterClauseWihtKey, filterResult);
				}
			}
			if (!string.IsNullOrWhiteSpace(form.ListQueryFilter))
			{
				para.FilterClauseWihtKey = StringUtils.JoinFilterString(para.FilterClauseWihtKey, form.ListQueryFilter);
			}
			//控制列表固定条件的过滤
			if (!string.IsNullOrWhiteSpace(form.ListFixedFilter))
			{
				para.FilterClauseWihtKey = StringUtils.JoinFilterString(para.FilterClauseWihtKey, form.ListFixedFilter);
			}
			// From here on the statement is built as in ExecuteQuickLookupQuery, but with no blank
			// FNumber column or lookup hook.
			var builder = new QueryBuilder(ctx, queryInfo, para);
			var oQuery = builder.BuilderQuery();
			if (paramList == null)
			{
				paramList = new List<SqlParam>();
			}
			ListUtils.AddSqlParams(paramList, builder.SqlParams);

			StringBuilder sb = new StringBuilder();
			int topNum = 20;
			if (para.limit != null)
			{
				topNum = para.limit.Value;
			}
			sb.Append(" SELECT ").Append(string.Format("{0}{1} ", " TOP ", topNum)).Append(oQuery.SQLSelect);


			StringBuilder wfP = new StringBuilder();
			wfP.Append(" FROM ").Append(oQuery.SQLFrom);
			if (!string.IsNullOrWhiteSpace(oQuery.SQLWhere))
			{
				wfP.Append(" WHERE ").Append(oQuery.SQLWhere);
			}
			string singleOrgQueryConddialect = "";
			// Same single-org master restriction as in ExecuteQuickLookupQuery: a WITH join or an
			// Oracle EXISTS.
			if (!ctx.IsStandardEdition() && para.IsSingleForQuery && !ObjectUtils.IsNullOrEmpty(form.MasterPKFieldName))
			{
				if (ListUtils.IsEmpty(para.IsolationOrgList) || para.IsolationOrgList.Count > 1)
				{
					var em = queryInfo.Businessinfo.GetEntity(0);
					string ta = em.TableAlias;
					string al = ta + "sfq";
					sb.AppendLine().Append(" FROM ");
					sb.AppendLine(oQuery.SQLFrom);
					
					StringBuilder sbIsuSelect = new StringBuilder();
					sbIsuSelect.Append(" SELECT ");

					string defaultAdditionalFilter = "";
					if (((Dictionary<string, object>)para.CustomParams).ContainsKey("_RECENTSELECTBASEDATA_"))
					{
						defaultAdditionalFilter = ObjectUtils.GetString(para.CustomParams["_RECENTSELECTBASEDATA_"]);
					}
					if (ctx.DatabaseType != DatabaseType.Oracle || KDConfiguration.Current.IsLookupSearchUseWith)//单组织下key+单引号拼接；mysql/sql server使用with
					{
						sbIsuSelect.AppendFormat(" DISTINCT {0}.{1} ", ta, form.MasterPKFieldName);
						sbIsuSelect.AppendLine().Append(wfP.ToString());
						singleOrgQueryConddialect = string.Format("WITH {0} AS ({1})", al, TransUtil.Translate(sbIsuSelect.ToString(), (int)ctx.DatabaseType));

						sb.AppendLine($"{" INNER JOIN "}{ al}{" ON "}{ta}.{ form.PkFieldName}={al}.{form.MasterPKFieldName} ");
						var where = builder.BuildSQLIsShowUsedForLook(" AND ");
						if (where.StartsWith(" AND "))
						{
							where = where.Remove(0, 5);
						}
						if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(defaultAdditionalFilter))
						{
							where = ObjectUtils.IsNullOrEmptyOrWhiteSpace(where) ? defaultAdditionalFilter : where + " AND " + defaultAdditionalFilter;
						}
						if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(where))
						{
							sb.Append(" WHERE ");
							sb.AppendLine(where);
						}
					}
					else//oracle使用exists
					{
						sbIsuSelect.AppendFormat(" {0}.{1} ", ta, form.MasterPKFieldName);
						sbIsuSelect.AppendLine().Append(wfP.ToString());
						var exp = $"{ta}.{form.PkFieldName}={ta}.{form.MasterPKFieldName} {(ObjectUtils.IsNullOrEmptyOrWhiteSpace(defaultAdditionalFilter) ? "" : " AND " + defaultAdditionalFilter)} {"AND EXISTS(SELECT 1 FROM ("}{sbIsuSelect.ToString()}{") " }{al}{" WHERE " }{$"{ta}.{form.MasterPKFieldName}={al}.{form.MasterPKFieldName})"}";
						sb.Append(" WHERE ");
						sb.AppendLine(exp);
					}
				}
				else
				{
					sb.Append(wfP.ToString());
				}
			}
			else
			{
				sb.Append(wfP.ToString());

			}
			if (!string.IsNullOrWhiteSpace(oQuery.SQLGroupBy))
			{
				sb.Append(" GROUP BY ").Append(oQuery.SQLGroupBy);
			}
			if (!string.IsNullOrWhiteSpace(oQuery.SQLOrderBy))
			{
				sb.Append(" ORDER BY ").Append(oQuery.SQLOrderBy);
			}
			// Caching follows the same rule as the fixed path: off for history entities or when
			// StopCache is set.
			var first = this.RetutnQuickData(ctx, para, paramList, oQuery, sb, this.QuickDataCanUseCache(queryInfo) && !para.StopCache, singleOrgQueryConddialect);

			var result = new DynamicObjectCollection(first.DynamicCollectionItemPropertyType);
			// Skips rows before start-1, as the fixed path does.
			for (int i = para.start.Value - 1; i < first.Count; i++)
			{
				result.Add(first[i]);
			}
			return result;
		}

		private bool QuickDataCanUseCache(QueryInfo queryInfo)
		{
			if (queryInfo != null && queryInfo.Businessinfo != null)
			{
				// Rows from history entities bypass the quick lookup cache; with no metadata,
				// caching is allowed.
				return !queryInfo.Businessinfo.Entrys.Any(o => o.SchemaType == SchemaType.HistoryEntity);
			}
			return true;
		}

		private bool IsSpecialCharQueryEnabled(Context ctx)
		{
			// Reads the BOS_PlatformConfig system parameter; a missing object, missing field or
			// null value all count as disabled.
			var sys = new SystemParameterService().Load(ctx, 0, 0, "BOS_PlatformConfig", 0, true);
			if (sys != null && Kingdee.BOS.Util.DynamicObjectUtils.Contains(sys, "FSpecialCharQueryEnabled") && sys["FSpecialCharQueryEnabled"] != null && Convert.ToBoolean(sys["FSpecialCharQueryEnabled"]))
			{
				return true;
			}
			return false;
		}

		public DynamicObjectCollection GetDynamicObjectCollection(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList = null)
		{
			string sql;
			return this.GetDynamicObjectCollectionAndQuerySql(ctx, para, paramList, out sql);
		}
		/// <summary>
		/// querySql returns the exact optimized SQL that was executed, paged when the query object
		/// has a limit.
		/// </summary>
		public DynamicObjectCollection GetDynamicObjectCollectionAndQuerySql(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList, out string querySql)
		{
			QueryObject oQuery = this.GetQueryObject(ctx, para);
			// Subclass hook called after the query object is built and before its SQL text is
			// produced, so overrides can change both the object and paramList.
			ChangeQuerySql(ctx, oQuery, paramList);
			if (oQuery.Limit > 0)
			{
				querySql = oQuery.ToSplitPageSqlQueryString();
			}
			else
			{
				querySql = oQuery.ToSqlQueryString();
			}
			// para.SqlParams come first, then the passed list; with none at all the SQL runs
			// without a parameter array.
			List<SqlParam> paramListFull = new List<SqlParam>();
			if (para.SqlParams != null)
			{
				paramListFull.AddRange(para.SqlParams);
			}
			if (paramList != null)
			{
				paramListFull.AddRange(paramList);
			}
			querySql = DbQueryUtils.OptimizeSelectSQL(ctx, querySql, para.IsParallelQeury);
			if (paramListFull.Count == 0)
			{
				return DBUtils.ExecuteDynamicObject(ctx, querySql, oQuery.DynamicObjectType);
			}
			return DBUtils.ExecuteDynamicObject(ctx, querySql, oQuery.DynamicObjectType, null, CommandType.Text, paramListFull.ToArray());
		} 

		/// <summary>
		/// 根据查询条件获取基础资料头
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="para"></param>
		/// <returns></returns>
		public DynamicObjectCollection GetMemberwiseDynamicObject(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList = null)
		{
			// Runs the query like GetDynamicObjectCollection but ignores paging, then passes the
			// rows to a cached reference-object loader before returning them.
			QueryObject oQuery = this.GetQueryObject(ctx, para);
			DynamicObjectType dyType = oQuery.DynamicObjectType;
			string sql = oQuery.ToSqlQueryString();
			sql = DbQueryUtils.OptimizeSelectSQL(ctx, sql, para.IsParallelQeury);
			DynamicObjectCollection queryCollection;
			List<SqlParam> paramListFull = GetAllSqlParams(para, paramList);
			if (paramListFull == null)
				queryCollection = DBUtils.ExecuteDynamicObject(ctx, sql, dyType);
			else
				queryCollection = DBUtils.ExecuteDynamicObject(ctx, sql, dyType, null, CommandType.Text, paramListFull.ToArray());
			// The loader works over the rows' own DynamicObjectType, so it covers only properties
			// that the built query type declares.
			IDbDriver driver = new OLEDbDriver(ctx);
			LoadReferenceObjectManager loader = new CachedLoadReferenceObjectManager(ctx, dyType, driver, false);
			loader.Load(queryCollection.ToArray());
			return queryCollection;
		}

		/// <summary>
		/// 快速创建构查询参数SqlBuilderParameter
		/// </summary>
		/// <param name="filterString">过滤条件</param>
		/// <param name="queryInfo">查询模型</param>
		/// <param name="selectedItems">查询字段</param>
		/// <returns></returns>
		public SqlBuilderParameter CreateFilterParam(string filterString, QueryInfo queryInfo, List<SelectorItemInfo> selectedItems)
		{
			SqlBuilderParameter paramter = new SqlBuilderParameter();
			if (!StringUtils.IsEmpty(filterString))
			{
				paramter.FilterClauseWihtKey = filterString;
			}
			// Keys come from each item's PropertyName; a null selectedItems throws here.
			paramter.SelectedFieldKeys = selectedItems.Select(p => p.PropertyName).ToList();
			//在SqlBuilderParameter中添加SelectEntityTables
			SetSelectEntityTables(queryInfo, paramter);
			return paramter;
		}

		/// <summary>
		/// QueryInfo去重后添加到SqlBuilderParameter中
		/// </summary>
		/// <param name="queryInfo"></param>
		/// <param name="sqlBuilderParameter"></param>
		private void SetSelectEntityTables(QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter)
		{
			// Keeps the entity tables of the selected fields: names matched case-insensitively,
			// fields without a table skipped, table keys deduplicated.
			IEnumerable<string> allEntityTableKeys = queryInfo.SelectFields.Where(x => sqlBuilderParameter.SelectedFieldKeys.Count(key => key.EqualsIgnoreCase(x.FieldName)) > 0 && x.EntityTable != null)
																			.Select(x => x.EntityTable.Key).ToList().Distinct();
			if (sqlBuilderParameter.SelectEntityTables == null)
			{
				sqlBuilderParameter.SelectEntityTables = new List<EntityTable>();
			}
			IEnumerable<EntityTable> entityTables = queryInfo.EntityTables.Where(x => allEntityTableKeys.Contains(x.Key));
			foreach (EntityTable table in entityTables)
			{
				// List.Contains equality prevents duplicates with tables the parameter already
				// held.
				if (!sqlBuilderParameter.SelectEntityTables.Contains(table))
				{
					sqlBuilderParameter.SelectEntityTables.Add(table);
				}
			}
		}


		/// <summary>
		/// 根据查询条件获取DataTable
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="para"></param>
		/// <returns></returns>
		public DataTable GetDataTable(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList = null)
		{
			// This overload neither pages nor optimizes: it always uses the full statement.
			QueryObject oQuery = this.GetQueryObject(ctx, para);
			string sql = oQuery.ToSqlQueryString();
			// May be the caller's list or null when para carries no parameters.
			List<SqlParam> paramListFull = GetAllSqlParams(para, paramList);
			DataTable dt = DBUtils.ExecuteDataSet(ctx, sql, paramListFull).Tables[0];
			return dt;
		}

		/// <summary>
		/// 根据查询条件获取DataTable
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="para"></param>
		/// <param name="isSupportPaging">是否支持分页</param>
		/// <returns></returns>
		public DataTable GetDataTable(Context ctx, QueryBuilderParemeter para, bool isSupportPaging, List<SqlParam> paramList = null)
		{
			QueryObject oQuery = this.GetQueryObject(ctx, para);
			String sqlStr;
			// Paging SQL is used only when the caller allows it and the query has a positive
			// limit.
			if (isSupportPaging && oQuery.Limit > 0)
			{
				sqlStr = oQuery.ToSplitPageSqlQueryString();
			}
			else
			{
				sqlStr = oQuery.ToSqlQueryString();
			}
			sqlStr = DbQueryUtils.OptimizeSelectSQL(ctx, sqlStr, para.IsParallelQeury);
			List<SqlParam> paramListFull = GetAllSqlParams(para, paramList);
			DataTable dt = DBUtils.ExecuteDataSet(ctx, sqlStr, paramListFull).Tables[0];
			return dt;
		}

		/// <summary>
		/// The parameters carried on the query parameter object, then those passed beside it.
		/// </summary>
		private static List<SqlParam> GetAllSqlParams(QueryBuilderParemeter para, List<SqlParam> paramList)
		{
			// With no para parameters the caller's list is returned as is, possibly null, rather
			// than copied. Example: 2 para parameters plus 1 passed gives a new list of 3, para's
			// first.
			if (para.SqlParams == null || para.SqlParams.Count == 0)
			{
				return paramList;
			}
			List<SqlParam> allParams = new List<SqlParam>(para.SqlParams);
			if (paramList != null)
			{
				allParams.AddRange(paramList);
			}
			return allParams;
		}

		/// <summary>
		/// Virtual so subclasses can supply QueryInfo another way; FormId is required only when no
		/// BusinessInfo is passed.
		/// </summary>
		protected virtual QueryInfo GetQueryInfo(Context ctx, QueryBuilderParemeter para)
		{
			QueryInfo queryInfo = null;
			if (para.BusinessInfo == null)
			{
				if (string.IsNullOrWhiteSpace(para.FormId))
				{
					throw new ArgumentNullException("QueryBuilderParemeter.FormId");
				}
				var metaDataService = new MetaDataService();
				var formmetadata = metaDataService.Load(ctx, para.FormId, true);
				var meta = (FormMetadata)formmetadata;
				if (!string.IsNullOrWhiteSpace(para.TableName))
				{
					//表名跟元数据的表名一致，不需要拷贝一份数据,如果不一致，会导致克隆大量的字段数据，增加资源与时间
					//建议指向一个表的表名传递进来一样的值，以保证此效率
					if (meta.BusinessInfo.GetEntity(0).TableName.EqualsIgnoreCase(para.TableName))
					{
						// Same table name: the loaded metadata object is used directly, with no
						// copy.
						queryInfo = new QueryInfo(meta.BusinessInfo);//使用元数据对象
					}
					else
					{
						// A different table name is set on a deep copy so the loaded metadata's
						// first entity keeps its table name.
						var bizInfo = (BusinessInfo)ObjectUtils.CreateCopy(meta.BusinessInfo);
						bizInfo.GetEntity(0).TableName = para.TableName;
						queryInfo = new QueryInfo(bizInfo);
					}
				}
				else
				{
					if (Kingdee.BOS.Orm.Cvp.CvpUtils.StopUseCvp)//不需要CVS
					{
						//因为缓存的是BusinessInfo这个对象的一个属性，包含CVS的情况下快速拷贝对象属性时会用到缓存，不拷贝的话在获取并修改fromtables(CVS)属性时，会导致前后不一致
						//即使每次都拷贝一份，也能保证前后一致，但会一直拷贝，有一部分的对象是不需要拷贝的，数据量小也不会差太多，故只不需要CVS的场景时清一次缓存。
						meta.BusinessInfo.ClearQueryInfo();
					}
					
					// With CVP off, the query info is cleared before and after this call so the
					// returned QueryInfo is built fresh and not left cached on the metadata.
					queryInfo = meta.BusinessInfo.GetQueryInfo();
					if (Kingdee.BOS.Orm.Cvp.CvpUtils.StopUseCvp)//不需要CVS
					{
						meta.BusinessInfo.ClearQueryInfo();
					}
				}
			}
			else
			{
				queryInfo = para.BusinessInfo.GetQueryInfo();
			}
			return queryInfo;
		}

		/// <summary>
		/// Empty by default; only GetDynamicObjectCollectionAndQuerySql calls it.
		/// </summary>
		protected virtual void ChangeQuerySql(Context ctx, QueryObject queryObject, List<SqlParam> paramList)
		{
		}

		/// <summary>
		/// Keeps one recent-selection row per item, user, base form and form by deleting matching
		/// rows and then inserting the new one. Returns true whenever both statements complete.
		/// </summary>
		public bool AddRecentSearchSelectData(Context ctx, RecentSearchData data)
		{
			// A missing form id is stored as a single space, and the delete uses the same value,
			// so the two statements match the same rows.
			var formId = data.FormId.IsNullOrEmptyOrWhiteSpace() ? " " : data.FormId;
			var parameters = new List<SqlParam>();
			// Rows match on FID, or also on FMSTERID when a master id is given, which removes
			// earlier entries for other records under the same master.
			var sql = $@"DELETE T_BOS_RECENTSELECTBASEDATA WHERE 
(FID=@FID {(data.MsterId.IsNullOrEmptyOrWhiteSpace() ? "" : " OR "+ "FMSTERID=@FMSTERID")})
AND FBASEFORMID=@FBASEFORMID
AND FFORMID=@FFORMID
AND FUSERID=@FUSERID";
			parameters.Add(new SqlParam("@FID", KDDbType.String, data.FID));
			if (!data.MsterId.IsNullOrEmptyOrWhiteSpace())
			{
				parameters.Add(new SqlParam("@FMSTERID", KDDbType.String, data.MsterId));
			}
			parameters.Add(new SqlParam("@FBASEFORMID", KDDbType.String, data.BaseFormId));
			parameters.Add(new SqlParam("@FFORMID", KDDbType.String, formId));
			parameters.Add(new SqlParam("@FUSERID", KDDbType.Int64, data.UserId));
			DBUtils.Execute(ctx, sql, parameters);

			parameters = new List<SqlParam>();
			sql = $@"INSERT INTO T_BOS_RECENTSELECTBASEDATA(FPKID,FMSTERID,FID,FBASEFORMID,FFORMID,FUSERID,FUPDATETIME) VALUES(@FPKID,@FMSTERID,@FID,@FBASEFORMID,@FFORMID,@FUSERID,@FUPDATETIME)";
			// The new row's key is the next value of the table's Int64 sequence.
			parameters.Add(new SqlParam("@FPKID", KDDbType.Int64, new DBService().GetSequenceInt64(ctx, "T_BOS_RECENTSELECTBASEDATA", 1).First()));
			parameters.Add(new SqlParam("@FMSTERID", KDDbType.String, data.MsterId));
			parameters.Add(new SqlParam("@FID", KDDbType.String, data.FID));
			parameters.Add(new SqlParam("@FBASEFORMID", KDDbType.String, data.BaseFormId));
			parameters.Add(new SqlParam("@FFORMID", KDDbType.String, formId));
			parameters.Add(new SqlParam("@FUSERID", KDDbType.Int64, data.UserId));
			parameters.Add(new SqlParam("@FUPDATETIME", KDDbType.DateTime, data.UpdateTime));
			DBUtils.Execute(ctx, sql, parameters);
			return true;
		}
	}
}
