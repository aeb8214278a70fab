// Stand-in for the platform's Kingdee.BOS.Core.Objects.WeiXin.WeiXinOfficialAccountType: the kind of a WeChat account (its FOFFICIALACCTYPE).
namespace Kingdee.BOS.Core.Objects.WeiXin
{
    public enum WeiXinOfficialAccountType
    {
        OA_Standard = 0,
        OA_QyWeiXin = 1,
        Agent = 2,
        CorpConfig = 3,
        Independent = 4,
        Synchro = 5
    }
}
