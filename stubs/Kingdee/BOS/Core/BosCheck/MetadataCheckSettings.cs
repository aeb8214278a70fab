// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.MetadataCheckSettings: what a metadata check task checks (kinds, priorities, objects by id and name).
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BosCheck
{
    public class MetadataCheckSettings
    {
        public List<BosCheckInfo.BosCheckType> CheckTypeList { get; set; } = new List<BosCheckInfo.BosCheckType>();

        public List<BosCheckInfo.BosCheckPriority> PriorityList { get; set; } = new List<BosCheckInfo.BosCheckPriority>();

        public Dictionary<string, string> ObjectList { get; set; } = new Dictionary<string, string>();
    }
}
