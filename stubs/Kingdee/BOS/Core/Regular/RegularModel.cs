// Stand-in for the platform's Kingdee.BOS.Core.Regular.RegularModel: a rule (regulation) as the regular service reads it.
namespace Kingdee.BOS.Core.Regular
{
    public class RegularModel
    {
        public string RegularId { get; set; }

        public string RegularNumber { get; set; }

        public string RegularName { get; set; }

        public string RegularObject { get; set; }

        public int SubSysid { get; set; }

        public string ComConditionId { get; set; }

        public string TarConditionId { get; set; }

        public string ChoseCondition { get; set; }
    }
}
