// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertPathElement: a path of a conversion flow from one form to another, with its rules.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertPathElement : Element
    {
        public string SourceFormId { get; set; }

        public string TargetFormId { get; set; }

        public List<ConvertRuleElement> Rules { get; set; } = new List<ConvertRuleElement>();
    }
}
