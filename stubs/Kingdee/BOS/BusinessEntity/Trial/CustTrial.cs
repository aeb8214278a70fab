// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Trial.CustTrial: a trial as shown to the customer.
namespace Kingdee.BOS.BusinessEntity.Trial
{
    public class CustTrial
    {
        public string Number { get; set; }

        public string Name { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string Description { get; set; }

        public string FormId { get; set; }

        public string PtNumber { get; set; }

        public string TopClassId { get; set; }

        public string Status { get; set; }

        public string CustName { get; set; }

        public string ProdInstCode { get; set; }
    }
}
