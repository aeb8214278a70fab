// Stand-in for the platform's Kingdee.BOS.Core.NetworkCtrl.NetWorkRunTimeParam: what a network control task is started for (bill, operation, function).
namespace Kingdee.BOS.Core.NetworkCtrl
{
    public class NetWorkRunTimeParam
    {
        public string InterID { get; set; }

        public LocaleValue BillName { get; set; }

        public LocaleValue OperationName { get; set; }

        public string OperationDesc { get; set; }

        public string FuncDeatilID { get; set; }

        public LocaleValue DateCenterName { get; set; }

        public LocaleValue TopSystemName { get; set; }

        public LocaleValue SubSystemName { get; set; }
    }
}
