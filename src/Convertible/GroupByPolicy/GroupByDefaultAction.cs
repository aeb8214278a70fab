/*
 * Groups source rows for a conversion and publishes the groupings in GroupingData. Do derives
 * head, entry and sub-entry grouping keys, then lets plugins replace both the keys and the source
 * data through FireOnBeforeGroupBy. It passes the results to
 * ConvertGroupByPolicy.GetGroupingsResult, together with EntryUpperLimitValue and the target form
 * id.
 */
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.GroupByPolicy
{
	[Serializable]
	public sealed class GroupByDefaultAction : ConvertLogicalUnit<ConvertGroupByPolicyElement>
	{
		[InputProperty]
		public DynamicObjectCollection SourceData { get; set; }

		[InputProperty]
		public BusinessInfo SourceBusinessInfo { get; set; }

		[InputProperty]
		public BusinessInfo TargetBusinessInfo { get; set; }

		[InputProperty]
		public string SourceEntryKey { get; set; }

		[InputProperty]
		public string SourceSubEntryKey { get; set; }

		[InputProperty]
		public ConvertPlugInProxy EventProxy { get; set; }

		[OutputProperty]
		public IEnumerable<object> GroupingData { get; set; }

		public override string Name
		{
			get
			{
				return "GroupingAction";
			}
		}

		[InputProperty]
		public int EntryUpperLimitValue { get; set; }

		[InputProperty]
		public Context Context { get; set; }

		public override void Do()
		{
			string pkFieldName = this.SourceBusinessInfo.GetForm().PkFieldName;
			// The head key is the source field mapped to the target main org, or empty when no
			// such mapping exists.
			string headGroupKey = this.GetHeadGroupKey();
			string entityPkFieldName = ConvertHelper.GetEntityPkFieldName(this.SourceBusinessInfo, this.SourceEntryKey);
			// The entry key is the header and entry primary key names joined by a comma, for
			// example "pk,entryPk".
			string entryGroupKey = pkFieldName + "," + entityPkFieldName;
			string subEntryGroupKey = ConvertHelper.GetEntityPkFieldName(this.SourceBusinessInfo, this.SourceSubEntryKey);
			BeforeGroupByEventArgs beforeGroupByEventArgs = new BeforeGroupByEventArgs(this.SourceData, this.SourceBusinessInfo, base.Configuration.GroupByMode, headGroupKey, entryGroupKey, subEntryGroupKey);
			this.EventProxy.FireOnBeforeGroupBy(beforeGroupByEventArgs);
			// The plugin's values overwrite the computed ones, so any change it makes to the data
			// or the keys takes effect.
			this.SourceData = beforeGroupByEventArgs.SourceData;
			headGroupKey = beforeGroupByEventArgs.HeadGroupKey;
			entryGroupKey = beforeGroupByEventArgs.EntryGroupKey;
			subEntryGroupKey = beforeGroupByEventArgs.SubEntryGroupKey;
			// entityPkFieldName is passed as originally computed, not taken from the
			// plugin-adjusted entry key.
			IEnumerable<object> groupingsResult = ConvertGroupByPolicy.GetGroupingsResult(this.SourceData, headGroupKey, entryGroupKey, subEntryGroupKey, this.EntryUpperLimitValue, this.Context, this.TargetBusinessInfo.GetForm().Id, entityPkFieldName);
			this.GroupingData = groupingsResult;
		}

		/// <summary>
		/// Uses the first DefaultConvertPolicyElement in the rule's policies to find the main-org
		/// field map. It returns empty when the org field, the map or the map's source key is
		/// missing.
		/// </summary>
		private string GetHeadGroupKey()
		{
			OrgField orgField = null;
			DefaultConvertPolicyElement defaultConvertPolicyElement = (from t in ((ConvertPolicyElement)base.Configuration).Rule.Policies
			where t is DefaultConvertPolicyElement
			select t).FirstOrDefault<ConvertPolicyElement>() as DefaultConvertPolicyElement;
			FieldMapElement mainOrgMap = ConvertHelper.GetMainOrgMap(this.TargetBusinessInfo, defaultConvertPolicyElement, out orgField);
			if (orgField == null || mainOrgMap == null || string.IsNullOrWhiteSpace(mainOrgMap.SourceFieldKey))
			{
				return string.Empty;
			}
			return mainOrgMap.SourceFieldKey;
		}
	}
}
