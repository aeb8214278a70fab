// Stand-in for the platform's Kingdee.BOS.Contracts.IYunZhiJiaAccessService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface IYunZhiJiaAccessService
    {
        Kingdee.BOS.BusinessEntity.YunZhiJia.ReportResult<Kingdee.BOS.BusinessEntity.YunZhiJia.Token> GetAccessToken(Context ctx, string appId, Kingdee.BOS.BusinessEntity.YunZhiJia.ScopeType scope);
    }
}
