// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.QuickLookupParemeter: a query for the quick look-up list of a base-data field, by what the user typed.
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class QuickLookupParemeter : QueryBuilderParemeter
    {
        public string KeyWord { get; set; }

        public JSONObject LookupConfig { get; set; }

        public bool IsSingleForQuery { get; set; }

        public bool StopCache { get; set; }

        public int? start { get; set; }

        public int? limit { get; set; }
    }
}
