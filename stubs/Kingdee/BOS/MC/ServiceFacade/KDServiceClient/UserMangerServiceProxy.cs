// Stand-in for the platform's Kingdee.BOS.MC.ServiceFacade.KDServiceClient.UserMangerServiceProxy: the client of the management site's user service, which no machine here runs; its calls fail as calls to an unreachable site do.
using System.Collections.Generic;
using System.Net;
using Kingdee.BOS.BusinessEntity.ManageCenter;
using Kingdee.BOS.ProductModel;

namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    public class UserMangerServiceProxy
    {
        public string HostURL { get; set; }

        public List<LoggedOnUserInfo> GetLoggedOnUsersByQueryPara(LoggedOnUserQueryPara para)
        {
            throw new WebException("The management site is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }
    }
}
