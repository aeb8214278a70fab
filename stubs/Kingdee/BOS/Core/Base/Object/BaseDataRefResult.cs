// Stand-in for the platform's Kingdee.BOS.Core.Base.Object.BaseDataRefResult: one record of a form that refers to a base data record.
namespace Kingdee.BOS.Core.Base.Object
{
    public class BaseDataRefResult
    {
        // The id of the referred record.
        public object Id { get; set; }

        public string FormId { get; set; }

        public string FormName { get; set; }

        public string BillNo { get; set; }
    }
}
