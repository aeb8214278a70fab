// Stand-in for the platform's Kingdee.BOS.Core.Objects.IBPM.ActionOperationData: an operation done on bills, as reported to the process platform.
namespace Kingdee.BOS.Core.Objects.IBPM
{
    public class ActionOperationData
    {
        public string FormId { get; set; }

        public long OperationId { get; set; }

        public string OperationCode { get; set; }

        public string KeyValues { get; set; }
    }
}
