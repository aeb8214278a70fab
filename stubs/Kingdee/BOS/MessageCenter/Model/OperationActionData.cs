// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.OperationActionData: an operation done on bills, as reported to the message centre.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.MessageCenter.Model
{
    public class OperationActionData
    {
        public string FormId { get; set; }

        public long OperationId { get; set; }

        public string OperationCode { get; set; }

        public string PKIds { get; set; }

        public DynamicObject[] Datas { get; set; }
    }
}
