// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Organizations.ApplyAllocateMaterials.MaterialStatusCheckInfos: material numbers sorted by their state in the source and destination organisations.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.Organizations.ApplyAllocateMaterials
{
    public class MaterialStatusCheckInfos
    {
        public List<string> SourceOrgNormalNumbers { get; set; } = new List<string>();

        public List<string> SourceOrgNotAuditNumbers { get; set; } = new List<string>();

        public List<string> SourceOrgForbidNumbers { get; set; } = new List<string>();

        public List<string> DestOrgNormalNumbers { get; set; } = new List<string>();

        public List<string> DestOrgNotAuditNumbers { get; set; } = new List<string>();

        public List<string> DestOrgForbidNumbers { get; set; } = new List<string>();
    }
}
