// Stand-in for the platform's Kingdee.BOS.Core.CloudHealthCenter.ClearService.ClearItemInfo: a data-clearing item and its condition.
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Core.CloudHealthCenter.ClearService
{
    public class ClearItemInfo
    {
        public long ItemId { get; set; }

        public string Name { get; set; }

        public JSONObject Condition { get; set; }
    }
}
