// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintDynamicItem: a dynamic text of a printed note, worked out against one bill's data.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintDynamicItem
    {
        public BusinessInfo BusinessInfo { get; set; }

        public DynamicObject DataEntity { get; set; }

        // The text with its expressions, and the text they give.
        public string DynamicText { get; set; }

        public string DynamicResult { get; set; }
    }
}
