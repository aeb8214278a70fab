// Stand-in for the platform's Kingdee.BOS.WebApi.Client.ApiClient: the client of another server's Web API, which no machine here runs; its calls fail as calls to an unreachable site do.
using System.Net;

namespace Kingdee.BOS.WebApi.Client
{
    public class ApiClient
    {
        public ApiClient(string serverUrl)
        {
            this.ServerUrl = serverUrl;
        }

        public string ServerUrl { get; private set; }

        public string LoginByRSAAuth(string parameters)
        {
            throw new WebException("The Web API server is not reachable: " + this.ServerUrl, WebExceptionStatus.ConnectFailure);
        }
    }
}
