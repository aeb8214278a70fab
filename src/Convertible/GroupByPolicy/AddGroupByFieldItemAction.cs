/*
 * Adds every group-by field key named in the policy to the query's select list. Do passes each of
 * the three configured comma-separated settings to AddSelectorItem. That method adds a
 * SelectorItemInfo for a plain key and a SelectorRefItemInfo for a dotted key, matching existing
 * items by key without regard to case.
 */
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.GroupByPolicy
{
	[Serializable]
	public sealed class AddGroupByFieldItemAction : ConvertLogicalUnit<ConvertGroupByPolicyElement>
	{
		[InputProperty]
		public Context Context { get; set; }

		[InputProperty]
		public BusinessInfo SourceBusinessInfo { get; set; }

		[InputProperty]
		public ConvertPlugInProxy EventProxy { get; set; }

		[InputProperty]
		[OutputProperty]
		public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

		public override void Do()
		{
			if (!string.IsNullOrEmpty(base.Configuration.GroupByField))
			{
				this.AddSelectorItem(base.Configuration.GroupByField);
			}
			if (!string.IsNullOrEmpty(base.Configuration.GroupByField2))
			{
				this.AddSelectorItem(base.Configuration.GroupByField2);
			}
			if (!string.IsNullOrEmpty(base.Configuration.GroupByField3))
			{
				this.AddSelectorItem(base.Configuration.GroupByField3);
			}
		}

		private void AddSelectorItem(string groupFields)
		{
			string[] fieldKeys = groupFields.Split(new char[]
			{
				','
			});
			foreach (string fieldKey in fieldKeys)
			{
				string[] keyParts = fieldKey.Split(new char[]
				{
					'.'
				});
				// The key is split on '.' only to count its parts; the whole key is what gets
				// matched and added.
				SelectorItemInfo selectorItemInfo = QueryBuilderParemeter.SelectItems.FirstOrDefault((SelectorItemInfo o) => o.Key.EqualsIgnoreCase(fieldKey));
				// A plain key is added even when a SelectorRefItemInfo with the same key already
				// exists. A dotted key is added only when no item matches, so an existing plain or
				// ref item is left alone.
				if (selectorItemInfo == null || selectorItemInfo is SelectorRefItemInfo)
				{
					if (keyParts.Length == 1)
					{
						QueryBuilderParemeter.SelectItems.Add(new SelectorItemInfo(fieldKey));
					}
					else if (!(selectorItemInfo is SelectorRefItemInfo))
					{
						QueryBuilderParemeter.SelectItems.Add(new SelectorRefItemInfo(fieldKey));
					}
				}
			}
		}
	}
}
