// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMessageVeriable: a variable such as {FBillHead.FBillNo} in an alert text.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StatusElement;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMessageVeriable
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public string EntityKey { get; set; }

        public string FiledName { get; set; }

        public string EntryPkFieldName { get; set; }

        public string SrcDisplayFieldName { get; set; }

        public Field Field { get; set; }

        public bool IsBelongToWarnDataSource { get; set; }

        public bool IsBaseDataField { get; set; }

        public bool IsBillStatusField { get; set; }

        public List<StatusItem> StatusItems { get; set; }

        public bool IsFSeq { get; set; }

        public bool IsNumericType { get; set; }
    }
}
