// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.SQLFilterField: a keyword of a SQL report as a filter field.
namespace Kingdee.BOS.Core.CommonFilter
{
    public class SQLFilterField
    {
        public string KeyWord { get; set; }

        public LocaleValue Caption { get; set; }

        public bool IsAllowInput { get; set; }

        public bool IsMultiSelect { get; set; }

        // The field's editor settings (its xtype tells a date field from a date-time field).
        public Kingdee.BOS.JSON.JSONObject Editor { get; set; }
    }
}
