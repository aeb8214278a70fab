// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Target.TargetUseObjectModel: a target as one object uses it (dimension and field).
using System;

namespace Kingdee.BOS.BusinessEntity.Target
{
    [Serializable]
    public class TargetUseObjectModel
    {
        public string TargetId { get; set; }

        public string TargetNumber { get; set; }

        public string TargetName { get; set; }

        public string TargetValueType { get; set; }

        public string DimenId { get; set; }

        public string DimenName { get; set; }

        public string TargetUseObjectId { get; set; }

        public string TargetUseFieldId { get; set; }

        public string TargetUseField { get; set; }
    }
}
