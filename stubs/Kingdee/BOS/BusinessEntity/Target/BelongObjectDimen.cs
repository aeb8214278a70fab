// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Target.BelongObjectDimen: an object a target's dimension is used by.
using System;

namespace Kingdee.BOS.BusinessEntity.Target
{
    [Serializable]
    public class BelongObjectDimen
    {
        public string TargetId { get; set; }

        public string ObjectId { get; set; }

        public string DimenId { get; set; }

        public string ObjUseFieldId { get; set; }
    }
}
