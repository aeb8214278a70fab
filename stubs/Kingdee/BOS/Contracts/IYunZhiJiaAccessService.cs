// Stand-in for the platform's Kingdee.BOS.Contracts.IYunZhiJiaAccessService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface IYunZhiJiaAccessService : IOpenAccessService
    {
        Kingdee.BOS.ProductModel.LightApp GetLightAppOfBuildBySelf(Context ctx, string appId);
        Kingdee.BOS.BusinessEntity.YunZhiJia.CloudApiResult<Kingdee.BOS.BusinessEntity.YunZhiJia.YZJKeyInfo> GetNewkeyBySN(string productSN, System.Collections.Generic.List<string> alias);
        Kingdee.BOS.BusinessEntity.YunZhiJia.NormalResult<Kingdee.BOS.ProductModel.LightApp> GetLightAppInfo(Context ctx, string appId);
        Kingdee.BOS.BusinessEntity.YunZhiJia.ReportResult<Kingdee.BOS.BusinessEntity.YunZhiJia.Token> GetGroupAccessToken(Context ctx, Kingdee.BOS.BusinessEntity.YunZhiJia.SecretType sectype);
    }
}
