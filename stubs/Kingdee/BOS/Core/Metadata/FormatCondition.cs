// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormatCondition: a list format rule on a field, with its further conditions.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    public class FormatCondition
    {
        // The field the rule formats.
        public string Key { get; set; }

        // The field whose value gives the colour.
        public string ColorField { get; set; }

        public List<FormatConditionAdv> FormatConditionAdvs { get; set; } = new List<FormatConditionAdv>();
    }
}
