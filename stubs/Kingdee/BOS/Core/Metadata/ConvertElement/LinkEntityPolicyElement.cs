// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.LinkEntityPolicyElement: an entry linked to an entry.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class LinkEntityPolicyElement : ConvertPolicyElement
    {
        public List<FieldMapElement> FieldMaps { get; set; } = new List<FieldMapElement>();

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.LinkEntityPolicy"; }
        }
    }
}
