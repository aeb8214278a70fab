// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Organizations.AllocateSourceInfo: one base data record and an organisation it may be shared to.
namespace Kingdee.BOS.BusinessEntity.Organizations
{
    public class AllocateSourceInfo
    {
        public string FormId { get; set; }

        public string SourceId { get; set; }

        public long DestOrgId { get; set; }
    }
}
