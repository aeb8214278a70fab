// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.ScopeType: the scope an access token of the mobile chat platform is asked for.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public enum ScopeType
    {
        app = 0,
        single = 1,
        group = 2,
        AppId = 3,
        Notice = 4,
        Person = 5
    }
}
