// Stand-in for the platform's Kingdee.BOS.BusinessEntity.InitImplementation.InitGuideStatus: the state of an initialisation guide for one organisation.
namespace Kingdee.BOS.BusinessEntity.InitImplementation
{
    public class InitGuideStatus
    {
        public string GuideFormId { get; set; }

        public string Status { get; set; }

        public int OrgID { get; set; }
    }
}
