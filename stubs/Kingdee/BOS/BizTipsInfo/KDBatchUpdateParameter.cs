// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.KDBatchUpdateParameter: one column set to one value in the rows of the given keys.
using System;

namespace Kingdee.BOS.BizTipsInfo
{
    [Serializable]
    public class KDBatchUpdateParameter
    {
        public string TableName { get; set; }

        public string KeyFieldName { get; set; }

        public string[] Keys { get; set; }

        public string PropertyName { get; set; }

        public KDDbType DBType { get; set; }

        public object Value { get; set; }
    }
}
