// Stand-in for the platform's Kingdee.BOS.Contracts.ISMSService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    public interface ISMSService
    {
        int GetSMSCount(Context ctx);
        bool SetSMSCount(Context ctx, int smsaddcount);
        Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.BusinessEntity.CloudPlatform.CloudApiInfo> SendMessage(Context ctx, Kingdee.BOS.BusinessEntity.CloudPlatform.CloudSMSInfo smsInfo);
    }
}
