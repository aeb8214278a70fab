// Stand-in for the platform's Kingdee.BOS.Core.NetworkCtrl.NetworkCtrlType: what a network control object guards (data centre, system, sub-system, function, bill operation ...).
namespace Kingdee.BOS.Core.NetworkCtrl
{
    public enum NetworkCtrlType
    {
        Datacenter = 1,
        TopSystem = 2,
        SecondaryHeadSystem = 3,
        SubSystem = 4,
        DetailsFunction = 5,
        BillAndOperation = 6,
        Downstream = 7,
        Entity = 8,
        RuleOperate = 9
    }
}
