// Stand-in for the platform's Kingdee.BOS.MC.ServiceFacade.KDServiceClient.MCSysParameterProxy: the client of the management site's system parameters, which no machine here runs; its calls fail as calls to an unreachable site do.
using System.Net;

namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    public class MCSysParameterProxy
    {
        public string HostURL { get; set; }

        public string GetParamter(string key)
        {
            throw new WebException("The management site is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }
    }
}
