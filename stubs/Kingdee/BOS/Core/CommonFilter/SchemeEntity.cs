// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.SchemeEntity: a saved filter scheme and its settings.
namespace Kingdee.BOS.Core.CommonFilter
{
    public class SchemeEntity
    {
        public string SchemeID { get; set; }

        public string FormID { get; set; }

        public string Name { get; set; }

        // The filter rows as the filter object reads them (FilterObject.Setting).
        public string FilterSetting { get; set; }

        public const string DEFAULT_SCHEME_NAME = "Default";

        public bool IsDefault { get; set; }

        public DefualtSchemeEnum DefaultFlag { get; set; }

        public long UserID { get; set; }

        public bool IsShare { get; set; }

        public int Seq { get; set; }

        public string SortSetting { get; set; }

        public string ColumnSetting { get; set; }

        public string CustomFilterSetting { get; set; }

        public string SummarySetting { get; set; }

        public string GroupSetting { get; set; }
    }
}
