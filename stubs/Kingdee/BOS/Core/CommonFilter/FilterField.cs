// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterField: a field a filter can compare: its query key (FieldName), caption, type and comparisons.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterField
    {
        public string Key { get; set; }

        // The key the query knows the column by ("FBillNo", "FMaterialId.FNumber").
        public string FieldName { get; set; }

        public LocaleValue Caption { get; set; }

        public int Seq { get; set; }

        public string EntityKey { get; set; }

        public LocaleValue EntityCaption { get; set; }

        public SqlStorageType FieldType { get; set; }

        public int DatabaseType { get; set; }

        public string CompareGroupID { get; set; }

        public string DefaultCompareID { get; set; }

        public int ElementTypeID { get; set; }

        public JSONObject Editor { get; set; }

        public JSONObject QuickFilterEditor { get; set; }

        public int QuickFilterElementTypeID { get; set; }

        // The sequence of the sub-field the filter reads, when it reads one.
        public int SubFieldSeq { get; set; }
    }
}
