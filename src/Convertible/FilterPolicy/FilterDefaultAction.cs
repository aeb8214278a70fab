/*
 * Builds the SQL filter that limits which source rows a conversion rule may select, and records a
 * readable description for each part of it. Do combines the policy's JSON filter setting, its
 * custom filter and the target-organization base-data restrictions, joining them with JoinFilter,
 * and then lets plugins rewrite the combined SQL through FireOnParseFilter. SplitFilterRows and
 * BuildFilterDesc split the JSON filter into bracket groups so that each group gets its own
 * description. A description is appended to FilterDescList only when its filter text is non-blank.
 * The final SQL is ANDed onto QueryBuilderParemeter.FilterClauseWihtKey.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.FilterPolicy
{
	/// <summary>
	/// Do adds to FilterDescList and reads and writes QueryBuilderParemeter in place, so both are
	/// expected to be assigned before it runs.
	/// </summary>
	[Serializable]
	public sealed class FilterDefaultAction : ConvertLogicalUnit<ConvertFilterPolicyElement>
	{
		/// <summary>
		/// Field type codes that GetUserNow checks for; any match makes the filter SQL be generated
		/// against the user's current time.
		/// </summary>
		private const int SmallDateTimeStorageType = 58;

		private const int DateTimeStorageType = 61;

		private const int TimestampStorageType = 189;

		[InputProperty]
		public Context Context { get; set; }

		[InputProperty]
		public ConvertRuleElement Rule { get; set; }

		[InputProperty]
		public BusinessInfo SourceBusinessInfo { get; set; }

		[InputProperty]
		public BusinessInfo TargetBusinessInfo { get; set; }

		[InputProperty]
		public ConvertPlugInProxy EventProxy { get; set; }

		[InputProperty]
		[OutputProperty]
		public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

		[InputProperty]
		[OutputProperty]
		public List<FilterDescription> FilterDescList { get; set; }

		[InputProperty]
		public long TargetMainOrgID { get; set; }

		[OutputProperty]
		public string FilterAlertMessage { get; set; }

		[OutputProperty]
		public string FilterAdditionalInstructions { get; set; }

		/// <summary>
		/// Each source (JSON filter, custom filter, org restriction) is built and ANDed in turn.
		/// The plugin then sees the whole SQL, and its result decides which descriptions are kept.
		/// </summary>
		public override void Do()
		{
			this.FilterAlertMessage = (string)((ConvertPolicyElement)base.Configuration).AlertMessage;
			string filterSql = string.Empty;
			List<FilterDescription> filterDescs = new List<FilterDescription>();
			FilterDescription custFilterDesc = null;
			FilterDescription targetOrgFilterDesc = null;
			FilterDescription plugFilterDesc = null;
			// When there is no JSON setting, filterSql stays empty and no per-group descriptions
			// are built.
			if (!string.IsNullOrWhiteSpace(base.Configuration.JsonSetting))
			{
				FilterObject filterObject = ConvertHelper.BuildFilterObject2(this.Context, ((ConvertPolicyElement)base.Configuration).Rule.SourceFormId, true);
				filterObject.Setting = base.Configuration.JsonSetting;
				filterObject.ExceptionMsg = ResManager.LoadKDString("在解析选单条件策略中的公式发生异常，异常信息：", "002002030032379", SubSystemType.BOS, new object[0]);
				// This is null unless some filter row has a date storage type.
				DateTime? userNow = this.GetUserNow(filterObject);
				filterSql = filterObject.GetFilterSQLString(this.Context, userNow);
				if (!string.IsNullOrWhiteSpace(filterSql))
				{
					filterDescs = this.BuildFilterDesc(filterObject, userNow);
				}
			}
			string custFilter = base.Configuration.CustFilter;
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(custFilter))
			{
				custFilter = string.Format("( {0} )", custFilter);
			}
			// The parsed custom filter is described and joined even when empty; JoinFilter then
			// returns the other side unchanged.
			CustFilterParse custFilterParse = new CustFilterParse(custFilter, this.SourceBusinessInfo);
			string parseResult = custFilterParse.GetParseResult();
			custFilterDesc = this.BuildCustFilterDesc(parseResult);
			filterSql = this.JoinFilter(filterSql, parseResult);
			HashSet<string> orgBDFieldNames = new HashSet<string>();
			string targetOrgFilter = this.BuildTargetOrgBDFilter(ref orgBDFieldNames);
			string targetOrgTitle = ResManager.LoadKDString("受限于目标组织基础资料属性值", "002002030024383", SubSystemType.BOS, new object[0]);
			string targetOrgDesc = ResManager.LoadKDString("基础资料属性不符合目标组织要求:", "002002030026231", SubSystemType.BOS, new object[0]);
			targetOrgDesc += string.Join(",", orgBDFieldNames);
			// This is built even when targetOrgFilter is empty; it is added to FilterDescList only
			// if its filter turns out non-blank.
			targetOrgFilterDesc = new FilterDescription(targetOrgTitle, targetOrgFilter, targetOrgDesc, FilterModel.GetFilterRecords);
			filterSql = this.JoinFilter(filterSql, targetOrgFilter);
			string eventFilter = filterSql;
			ParseFilterEventArgs parseFilterEventArgs = new ParseFilterEventArgs(this.Context, this.SourceBusinessInfo, eventFilter);
			this.EventProxy.FireOnParseFilter(parseFilterEventArgs);
			eventFilter = parseFilterEventArgs.FilterPolicySQL;
			// A blank plugin result clears the whole filter and no descriptions are recorded.
			if (string.IsNullOrWhiteSpace(eventFilter))
			{
				filterSql = "";
			}
			else
			{
				// If the plugin kept the built SQL as a substring (for example by appending an
				// extra condition), the built-in descriptions still apply. An empty filterSql also
				// lands here, because IndexOf of an empty string is 0.
				if (eventFilter.IndexOf(filterSql) >= 0)
				{
					foreach (FilterDescription filterDesc in filterDescs)
					{
						if (filterDesc != null && !string.IsNullOrWhiteSpace(filterDesc.Filter))
						{
							this.FilterDescList.Add(filterDesc);
						}
					}
					if (custFilterDesc != null && !string.IsNullOrWhiteSpace(custFilterDesc.Filter))
					{
						this.FilterDescList.Add(custFilterDesc);
					}
					if (targetOrgFilterDesc != null && !string.IsNullOrWhiteSpace(targetOrgFilterDesc.Filter))
					{
						this.FilterDescList.Add(targetOrgFilterDesc);
					}
					// Only the plugin's added text is described; BuildPlugFilterDesc replaces the
					// original part with 1 = 1.
					if (!eventFilter.Equals(filterSql))
					{
						plugFilterDesc = this.BuildPlugFilterDesc(eventFilter, parseFilterEventArgs.PlugFilterDesc, filterSql);
						if (plugFilterDesc != null && !string.IsNullOrWhiteSpace(plugFilterDesc.Filter))
						{
							this.FilterDescList.Add(plugFilterDesc);
						}
					}
				}
				else
				{
					// The plugin replaced the filter, so only the plugin's description is
					// recorded.
					plugFilterDesc = this.BuildPlugFilterDesc(eventFilter, parseFilterEventArgs.PlugFilterDesc, filterSql);
					if (plugFilterDesc != null && !string.IsNullOrWhiteSpace(plugFilterDesc.Filter))
					{
						this.FilterDescList.Add(plugFilterDesc);
					}
				}
				filterSql = eventFilter;
			}
			// This ANDs onto any clause already on the query builder instead of overwriting it.
			this.QueryBuilderParemeter.FilterClauseWihtKey = this.JoinFilter(this.QueryBuilderParemeter.FilterClauseWihtKey, filterSql);
		}

		/// <summary>
		/// Stops at the first row whose field type matches one of the three constants. The user's
		/// date-time is fetched from ITimeService only in that case; with no matching row, or no
		/// rows at all, it returns null.
		/// </summary>
		private DateTime? GetUserNow(FilterObject filter)
		{
			bool hasDateField = false;
			foreach (FilterRow filterRow in filter.FilterRows)
			{
				int fieldType = (int)filterRow.FilterField.FieldType;
				hasDateField = (fieldType == SmallDateTimeStorageType || fieldType == TimestampStorageType || fieldType == DateTimeStorageType);
				if (hasDateField)
				{
					break;
				}
			}
			if (hasDateField)
			{
				return new DateTime?(ServiceHelper.GetService<ITimeService>().GetUserDateTime(this.Context));
			}
			return null;
		}

		/// <summary>
		/// Returns empty when no elements are configured. Otherwise it ANDs each element's filter,
		/// and JoinFilter drops blank ones. orgBDFieldNames collects display names across all
		/// elements.
		/// </summary>
		private string BuildTargetOrgBDFilter(ref HashSet<string> orgBDFieldNames)
		{
			if (base.Configuration.TargetOrgBDFilterList == null || base.Configuration.TargetOrgBDFilterList.Count == 0)
			{
				return string.Empty;
			}
			string filter = string.Empty;
			foreach (TargetOrgBDFilterElement filterObject in base.Configuration.TargetOrgBDFilterList)
			{
				filter = this.JoinFilter(filter, this.BuildOneTargetBDOrgFilter(filterObject, ref orgBDFieldNames));
			}
			return filter;
		}

		/// <summary>
		/// Records a display name for each listed reference property. When
		/// ConvertHelper.IsAddOrgSelectorItem yields an org field key, it also rewrites those
		/// property references to their .Org form and ANDs a use-organization condition. The result
		/// is wrapped in spaced parentheses unless blank.
		/// </summary>
		private string BuildOneTargetBDOrgFilter(TargetOrgBDFilterElement filterObject, ref HashSet<string> orgBDFieldNames)
		{
			string baseDataFieldKey = filterObject.BaseDataFieldKey;
			// RefPropertyKey holds comma-separated property keys; blank entries are skipped in
			// both loops.
			string[] refPropertyKeys = filterObject.RefPropertyKey.Split(new char[]
			{
				','
			});
			string filter = filterObject.Filter;
			DefaultConvertPolicyElement defaultConvertPolicyElement = (from t in this.Rule.Policies
			where t is DefaultConvertPolicyElement
			select t).FirstOrDefault<ConvertPolicyElement>() as DefaultConvertPolicyElement;
			Field field = this.SourceBusinessInfo.GetField(baseDataFieldKey);
			BaseDataField baseDataField = field as BaseDataField;
			// Uses the lookup object's name, or the field's own name when the lookup object or its
			// name is missing.
			string lookUpName = (baseDataField.LookUpObject != null && baseDataField.LookUpObject.Name != null) ? baseDataField.LookUpObject.Name.ToString() : field.Name.ToString();
			foreach (string refPropertyKey in refPropertyKeys)
			{
				if (!string.IsNullOrWhiteSpace(refPropertyKey))
				{
					RefPropertyElement refPropertyElement = baseDataField.RefPropertyKeys.FirstOrDefault((RefPropertyElement t) => t.Key.EqualsIgnoreCase(refPropertyKey));
					string refPropertyName = (refPropertyElement != null && refPropertyElement.Name != null) ? refPropertyElement.Name.ToString() : refPropertyKey;
					// For example, lookup name L and property name P give "L.P", which Do lists in
					// the description text.
					string orgBDFieldName = string.Format("{0}.{1}", lookUpName, refPropertyName);
					if (!orgBDFieldNames.Contains(orgBDFieldName))
					{
						orgBDFieldNames.Add(orgBDFieldName);
					}
				}
			}
			string orgFieldKey = string.Empty;
			// This stays null when no field map has this field as its source; it is passed on as
			// is.
			FieldMapElement fieldMapElement = defaultConvertPolicyElement.FieldMaps.FirstOrDefault((FieldMapElement item) => baseDataField.Key.EqualsIgnoreCase(item.SourceFieldKey));
			if (ConvertHelper.IsAddOrgSelectorItem(this.Context, this.SourceBusinessInfo, this.TargetBusinessInfo, defaultConvertPolicyElement, fieldMapElement, baseDataField, out orgFieldKey))
			{
				string orgFullFieldName = ConvertHelper.GetOrgFullFieldName(this.Context, this.SourceBusinessInfo.GetQueryInfo(), orgFieldKey);
				foreach (string refPropertyKey in refPropertyKeys)
				{
					if (!string.IsNullOrWhiteSpace(refPropertyKey))
					{
						// For example, base-data key B with property key P turns every "B.P" in
						// the filter text into "B.P.Org".
						filter = filter.Replace(string.Format("{0}.{1}", baseDataFieldKey, refPropertyKey), string.Format("{0}.{1}.Org", baseDataFieldKey, refPropertyKey));
					}
				}
				long useOrgId = this.GetUseOrgId(baseDataField);
				filter = this.JoinFilter(filter, this.GetUseOrgFilter(baseDataField, orgFullFieldName, useOrgId));
			}
			if (!string.IsNullOrWhiteSpace(filter))
			{
				filter = string.Format(" ({0}) ", filter);
			}
			return filter;
		}

		private long GetUseOrgId(BaseDataField bdField)
		{
			return this.TargetMainOrgID;
		}

		/// <summary>
		/// Returns empty when there is neither an org id nor a source org field. With only the id,
		/// the lookup's org must equal it. With only the source field, the lookup's org must equal
		/// that column. With both, the id applies to rows whose source org is 0, and other rows
		/// must match their source org.
		/// </summary>
		private string GetUseOrgFilter(BaseDataField bdField, string srcOrgFullFieldName, long useOrgId)
		{
			if (useOrgId == 0L && string.IsNullOrWhiteSpace(srcOrgFullFieldName))
			{
				return string.Empty;
			}
			// For example, field key B with lookup org field O gives "B.O.Id.Org".
			string orgField = string.Format("{0}.{1}.Id.Org", bdField.Key, bdField.LookUpObject.OrgFieldName);
			if (string.IsNullOrWhiteSpace(srcOrgFullFieldName))
			{
				return string.Format("{0} = {1}", orgField, useOrgId);
			}
			if (useOrgId == 0L)
			{
				return string.Format("{0} = {1}", orgField, srcOrgFullFieldName);
			}
			return string.Format("(({0} = {1} AND {2} = 0) OR ({0} = {2}))", orgField, useOrgId, srcOrgFullFieldName);
		}

		/// <summary>
		/// A blank side is dropped; if both are blank, filter2 is returned as given. For example,
		/// "a" and "b" give "( a ) AND ( b )".
		/// </summary>
		private string JoinFilter(string filter1, string filter2)
		{
			if (string.IsNullOrWhiteSpace(filter1))
			{
				return filter2;
			}
			if (string.IsNullOrWhiteSpace(filter2))
			{
				return filter1;
			}
			return string.Format("( {0} ) AND ( {1} )", filter1, filter2);
		}

		/// <summary>
		/// Each group from SplitFilterRows is loaded into filterObject in turn to produce its SQL
		/// and readable text. After the loop, filterObject holds only the last group's rows.
		/// </summary>
		private List<FilterDescription> BuildFilterDesc(FilterObject filterObject, DateTime? now)
		{
			List<FilterDescription> filterDescs = new List<FilterDescription>();
			FilterSqlBuilder filterSqlBuilder = new FilterSqlBuilder(this.Context, now);
			// A copy is needed because filterObject.FilterRows is cleared and refilled for each
			// group.
			List<FilterRow> rows = new List<FilterRow>(filterObject.FilterRows);
			string title = ResManager.LoadKDString("受限于过滤条件策略", "002002030024381", SubSystemType.BOS, new object[0]);
			List<List<FilterRow>> groups = this.SplitFilterRows(rows);
			foreach (List<FilterRow> group in groups)
			{
				if (group != null && group.Count != 0)
				{
					filterObject.FilterRows.Clear();
					group.ForEach(delegate(FilterRow t)
					{
						filterObject.AddFilterRow(t);
					});
					string filterSql = filterObject.GetFilterSQLString(this.Context, now);
					string filterDesc = filterSqlBuilder.BuildFilterSQL(filterObject, false, false);
					// The readable text falls back to the group's SQL when the builder produces
					// none.
					if (string.IsNullOrWhiteSpace(filterDesc))
					{
						filterDesc = (string.IsNullOrWhiteSpace(filterSql) ? "" : filterSql);
					}
					FilterDescription filterDescription = new FilterDescription(title, filterSql, filterDesc.Trim(), FilterModel.GetFilterRecords);
					filterDescs.Add(filterDescription);
				}
			}
			return filterDescs;
		}

		/// <summary>
		/// The description shows the configured description view, or the SQL when none is set. As a
		/// side output, this also sets FilterAdditionalInstructions.
		/// </summary>
		private FilterDescription BuildCustFilterDesc(string custFilterSQL)
		{
			string descView = base.Configuration.CustFilterDescView;
			if (string.IsNullOrWhiteSpace(descView))
			{
				descView = custFilterSQL;
			}
			string title = ResManager.LoadKDString("受限于过滤条件策略的附加条件", "002002030024382", SubSystemType.BOS, new object[0]);
			FilterDescription filterDescription = new FilterDescription(title, custFilterSQL, descView, FilterModel.GetFilterRecords, true);
			this.FilterAdditionalInstructions = filterDescription.FilterDesc;
			return filterDescription;
		}

		/// <summary>
		/// For example, an old filter A and a plugin result "( A ) AND ( B )" give "(  1 = 1 ) AND
		/// ( B )". This keeps the remaining text valid SQL while isolating the plugin's part.
		/// </summary>
		private FilterDescription BuildPlugFilterDesc(string eventFilter, string eventFilterDesc, string oldFullFilter)
		{
			string plugFilter = eventFilter;
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(oldFullFilter))
			{
				plugFilter = plugFilter.Replace(oldFullFilter, " 1 = 1");
			}
			string plugFilterDesc = eventFilterDesc;
			if (string.IsNullOrWhiteSpace(plugFilterDesc))
			{
				plugFilterDesc = plugFilter;
			}
			string title = ResManager.LoadKDString("受限于插件附加的条件", "002002030024384", SubSystemType.BOS, new object[0]);
			return new FilterDescription(title, plugFilter, plugFilterDesc, FilterModel.GetFilterRecords);
		}

		/// <summary>
		/// Splits rows into groups at points where the bracket depth returns to zero. For example,
		/// rows with brackets "(" / ")" / none give [r1,r2] and [r3]. The groups are split further
		/// only when every boundary between them is joined by AND, so the meaning of each piece
		/// stays the same.
		/// </summary>
		private List<List<FilterRow>> SplitFilterRows(List<FilterRow> rows)
		{
			List<List<FilterRow>> lstGroup = new List<List<FilterRow>>();
			if (rows == null || rows.Count == 0)
			{
				return lstGroup;
			}
			// A single row is its own group, and its brackets are left untouched.
			if (rows.Count == 1)
			{
				lstGroup.Add(rows);
				return lstGroup;
			}
			int depth = 0;
			List<FilterRow> current = new List<FilterRow>();
			foreach (FilterRow filterRow in rows)
			{
				// Counts bracket characters with spaces removed, so "( (" counts as 2.
				int leftCount = filterRow.LeftBracket.Replace(" ", "").Length;
				int rightCount = filterRow.RightBracket.Replace(" ", "").Length;
				depth += leftCount - rightCount;
				if (depth > 0)
				{
					current.Add(filterRow);
				}
				else
				{
					current.Add(filterRow);
					lstGroup.Add(current);
					current = new List<FilterRow>();
				}
			}
			if (current.Count > 0)
			{
				lstGroup.Add(current);
			}
			// One group means the whole list sits inside a single outer bracket pair. One bracket
			// is stripped from the first and last rows, and the list is split again. This changes
			// the shared FilterRow objects themselves.
			if (lstGroup.Count == 1)
			{
				string leftBracket = rows[0].LeftBracket.Replace(" ", "");
				string rightBracket = rows[rows.Count - 1].RightBracket.Replace(" ", "");
				rows[0].LeftBracket = leftBracket.Substring(1);
				rows[rows.Count - 1].RightBracket = rightBracket.Substring(1);
				lstGroup = this.SplitFilterRows(rows);
			}
			else
			{
				bool hasOr = false;
				// Looks at the Logic of the last row in each group except the final one.
				for (int i = 1; i < lstGroup.Count; i++)
				{
					List<FilterRow> previous = lstGroup[i - 1];
					if (previous[previous.Count - 1].Logic == LogicOperate.OR)
					{
						hasOr = true;
						break;
					}
				}
				if (hasOr)
				{
					// An OR between groups means they cannot be described separately, so the whole
					// list becomes one group.
					lstGroup = new List<List<FilterRow>>();
					lstGroup.Add(rows);
				}
				else
				{
					// A copy is needed because lstGroup is cleared and then refilled with each
					// group's sub-groups.
					List<List<FilterRow>> groups = new List<List<FilterRow>>(lstGroup);
					lstGroup.Clear();
					foreach (List<FilterRow> subRows in groups)
					{
						this.SplitFilterRows(subRows).ForEach(delegate(List<FilterRow> t)
						{
							lstGroup.Add(t);
						});
					}
				}
			}
			return lstGroup;
		}
	}
}
