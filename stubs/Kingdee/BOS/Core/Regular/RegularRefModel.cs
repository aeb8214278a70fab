// Stand-in for the platform's Kingdee.BOS.Core.Regular.RegularRefModel: a bill that refers to a rule (regulation).
namespace Kingdee.BOS.Core.Regular
{
    public class RegularRefModel
    {
        public string SlFid { get; set; }

        public string SlBillNo { get; set; }

        public string SlName { get; set; }

        public string RegularId { get; set; }

        public string RegularNumber { get; set; }

        public string RegularName { get; set; }
    }
}
