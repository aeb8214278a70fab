// Stand-in for the platform's Kingdee.BOS.Core.YunZhiJia.ScopeUtil: the scope names of the mobile chat platform's token requests.
using Kingdee.BOS.BusinessEntity.YunZhiJia;

namespace Kingdee.BOS.Core.YunZhiJia
{
    public static class ScopeUtil
    {
        public static string GetScopeType(ScopeType scope)
        {
            return scope.ToString();
        }
    }
}
