// Stand-in for the platform's Kingdee.BOS.Core.Report.RptKeyWordField: a keyword of a SQL report's SQL that its filter fills in.
namespace Kingdee.BOS.Core.Report
{
    public class RptKeyWordField
    {
        public string KeyWord { get; set; }

        public LocaleValue Name { get; set; }

        public bool IsAllowInput { get; set; }

        public bool IsMultiSelect { get; set; }

        // "-1" for a keyword the system fills in.
        public string DataSource { get; set; }

        // A BOSEnums.Enu_RptKeyWordValueType.
        public long ValueType { get; set; }
    }
}
