// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BaseData.BatchEditDetail: the outcome of a batch edit for one data row.
namespace Kingdee.BOS.BusinessEntity.BaseData
{
    public class BatchEditDetail
    {
        public object DataNumber { get; set; }

        public object DataID { get; set; }

        public bool Result { get; set; }

        public string Message { get; set; }
    }
}
