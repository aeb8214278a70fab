// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.DefaultConvertPolicyElement: the rule's main policy: entities and field mappings.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class DefaultConvertPolicyElement : ConvertPolicyElement
    {
        public string SourceEntryKey { get; set; }

        // Blank where the rule maps no sub-entry, as the policies read its key unchecked.
        public string SourceSubEntryKey { get; set; } = string.Empty;

        public string TargetEntryKey { get; set; }

        public string TargetSubEntryKey { get; set; } = string.Empty;

        public List<FieldMapElement> FieldMaps { get; set; } = new List<FieldMapElement>();

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.DefaultConvertPolicy"; }
        }
    }
}
