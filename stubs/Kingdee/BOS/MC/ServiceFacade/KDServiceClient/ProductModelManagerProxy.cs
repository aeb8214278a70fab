// Stand-in for the platform's Kingdee.BOS.MC.ServiceFacade.KDServiceClient.ProductModelManagerProxy: the client of the licence management site, which no machine here runs; its calls fail as calls to an unreachable site do.
using System;
using System.Collections.Generic;
using System.Net;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.ProductModel;

namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    public class ProductModelManagerProxy
    {
        public string HostURL { get; set; }

        public ResultInfo ResetRegisterUser(Context ctx, string dbId, List<LoggedOnUserInfo> users, string productId)
        {
            throw new WebException("The licence management site is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public ResultInfo UpdateUserKickInfo(Context ctx, string tenantId, List<string> userTokens)
        {
            throw new WebException("The licence management site is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }
    }
}
