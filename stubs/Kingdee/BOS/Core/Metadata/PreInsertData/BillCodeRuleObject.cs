// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.BillCodeRuleObject: a bill code rule (BOS_BillCodeRule) and its entries, as read.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class BillCodeRuleObject : AbstractPreInsertData
    {
        public List<CodeRuleEntry> RuleEntryList { get; set; } = new List<CodeRuleEntry>();

        public string BillFormID
        {
            get { object value; return this.Values.TryGetValue("BillFormID", out value) && value != null ? value.ToString() : null; }
        }

        public bool IsDefault
        {
            get { object value; return this.Values.TryGetValue("IsDefault", out value) && value != null && Convert.ToBoolean(value); }
            set { this.Values["IsDefault"] = value; }
        }

        // The rule with its entries in the "BillCodeRuleEntry" collection.
        public override DynamicObject BuildDynamicObject(DynamicObjectType dynamicObjectType)
        {
            DynamicObject data = base.BuildDynamicObject(dynamicObjectType);
            DynamicProperty entryProperty;
            if (dynamicObjectType.Properties.TryGetValue("BillCodeRuleEntry", out entryProperty))
            {
                DynamicObjectCollection entries = entryProperty.GetValue(data) as DynamicObjectCollection;
                if (entries != null)
                {
                    foreach (CodeRuleEntry entry in this.RuleEntryList)
                    {
                        entries.Add(entry.BuildDynamicObject(entries.DynamicCollectionItemPropertyType));
                    }
                }
            }
            return data;
        }
    }
}
