// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertRulePath: a source form to target form pair that rules convert along, with the forms' names.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertRulePath
    {
        public string SourceFormId { get; set; }

        public LocaleValue SourceFormName { get; set; }

        public string TargetFormId { get; set; }

        public LocaleValue TargetFormName { get; set; }
    }
}
