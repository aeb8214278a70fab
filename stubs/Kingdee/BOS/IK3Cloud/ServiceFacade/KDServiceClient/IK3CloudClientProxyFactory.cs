// Stand-in for the platform's Kingdee.BOS.IK3Cloud.ServiceFacade.KDServiceClient.IK3CloudClientProxyFactory: clients of the
// cloud services, which no machine here reaches; asking for one fails as an unreachable site does.
using System.Net;

namespace Kingdee.BOS.IK3Cloud.ServiceFacade.KDServiceClient
{
    public static class IK3CloudClientProxyFactory
    {
        public static T GetService<T>()
        {
            throw new WebException("The cloud service is not reachable.", WebExceptionStatus.ConnectFailure);
        }
    }
}
