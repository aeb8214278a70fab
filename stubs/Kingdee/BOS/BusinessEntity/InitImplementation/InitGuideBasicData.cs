// Stand-in for the platform's Kingdee.BOS.BusinessEntity.InitImplementation.InitGuideBasicData: a basic data form an initialisation guide asks for, in one locale.
namespace Kingdee.BOS.BusinessEntity.InitImplementation
{
    public class InitGuideBasicData
    {
        public string BasicDataFormId { get; set; }

        public string BasicDataFormName { get; set; }

        public string Description { get; set; }

        public string IsElasticDomain { get; set; }

        public int StrategyType { get; set; }

        public int BasicDataFID { get; set; }

        public int LocaleID { get; set; }
    }
}
