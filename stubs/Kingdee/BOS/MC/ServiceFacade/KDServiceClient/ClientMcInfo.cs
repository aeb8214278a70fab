// Stand-in for the platform's Kingdee.BOS.MC.ServiceFacade.KDServiceClient.ClientMcInfo: a tenant as the management centre describes it.
namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    public class ClientMcInfo
    {
        public string Host { get; set; }
    }
}
