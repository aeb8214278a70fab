// Stand-in for the platform's Kingdee.BOS.Contracts.IOpenAccessService: access tokens of the mobile chat platform; IYunZhiJiaAccessService extends it.
using Kingdee.BOS.BusinessEntity.YunZhiJia;

namespace Kingdee.BOS.Contracts
{
    public interface IOpenAccessService
    {
        ReportResult<Token> GetAccessToken(Context ctx, string appId, ScopeType scope);
    }
}
