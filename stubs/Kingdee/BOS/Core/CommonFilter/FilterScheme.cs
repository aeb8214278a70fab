// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterScheme: a filter scheme row (BOS_FilterScheme) and its stored scheme text.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterScheme
    {
        public FilterScheme(DynamicObject obj)
        {
            DataEntity = obj;
            Scheme = ObjectUtils.GetString(obj.Contains("Scheme") ? obj["Scheme"] : null);
        }

        public DynamicObject DataEntity { get; private set; }

        // The scheme serialized as XML (a SchemeEntity).
        public string Scheme { get; set; }
    }
}
