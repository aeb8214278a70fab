// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Target.TargetCalPlugInModel: the plug-in that calculates a target.
using System;

namespace Kingdee.BOS.BusinessEntity.Target
{
    [Serializable]
    public class TargetCalPlugInModel
    {
        public string TargetId { get; set; }

        public string PlugInId { get; set; }

        public string PluginName { get; set; }

        public int Seq { get; set; }

        // "1" when enabled.
        public string IsEnable { get; set; }

        public string Description { get; set; }
    }
}
