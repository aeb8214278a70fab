// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.ScopeType: the scope an access token of the mobile chat platform is asked for.
// AppId, Notice and Person tokens are asked for with a light app's id, whose secret authenticates them: they are app-scope tokens.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public enum ScopeType
    {
        app = 0,
        single = 1,
        group = 2,
        AppId = app,
        Notice = app,
        Person = app
    }
}
