// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Organizations.ApplyAllocateMaterials.NeedAllocateInfos: which materials still need sharing to an organisation, and why others can't be.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.Organizations.ApplyAllocateMaterials
{
    public class NeedAllocateInfos
    {
        public bool needAllocate { get; set; }

        public List<string> lstNeedAllocateMaterialIds { get; set; } = new List<string>();

        public List<string> lstNeedAllocateMaterialNumbers { get; set; } = new List<string>();

        public Dictionary<string, string> dicErrorMessages { get; set; } = new Dictionary<string, string>();
    }
}
