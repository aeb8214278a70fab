// Stand-in for the platform's Kingdee.BOS.BusinessEntity.InitImplementation.InitGuideStepStatus: the state of one step of an initialisation guide.
namespace Kingdee.BOS.BusinessEntity.InitImplementation
{
    public class InitGuideStepStatus
    {
        public string StepId { get; set; }

        public string Status { get; set; }
    }
}
