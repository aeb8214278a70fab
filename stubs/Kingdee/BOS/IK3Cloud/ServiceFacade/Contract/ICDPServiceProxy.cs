// Stand-in for the platform's Kingdee.BOS.IK3Cloud.ServiceFacade.Contract.ICDPServiceProxy: the cloud data platform's service (industry and domain data).
namespace Kingdee.BOS.IK3Cloud.ServiceFacade.Contract
{
    public interface ICDPServiceProxy
    {
        string CurrentCDPCtx { get; set; }

        string GetGuestCtx(string orgName);

        string HelloKingdee(string machineName);

        string GetIndustrytData(string cdpCtx);

        string GetDomainIdtData(string cdpCtx);

        string GetIndustrytVer(string cdpCtx);

        string GetDomainIdtVer(string cdpCtx);
    }
}
