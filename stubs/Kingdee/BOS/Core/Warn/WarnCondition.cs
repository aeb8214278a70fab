// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnCondition: the data condition of an alert plan, a data rule of its own kind.
using Kingdee.BOS.Core.Permission;

namespace Kingdee.BOS.Core.Warn
{
    public class WarnCondition : DataRule
    {
        public string SelectEntitis { get; set; }

        public string Message { get; set; }

        public bool Successful { get; set; }
    }
}
