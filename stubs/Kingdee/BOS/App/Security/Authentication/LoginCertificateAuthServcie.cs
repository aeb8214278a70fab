// Stand-in for the platform's Kingdee.BOS.App.Security.Authentication.LoginCertificateAuthServcie (assembly Kingdee.BOS.App.Security, loaded by name; the host resolves that name to this assembly): the sign-in service's certificates. A sign-in service is not rebuilt here, so it issues none and refuses.
using System;

namespace Kingdee.BOS.App.Security.Authentication
{
    public class LoginCertificateAuthServcie
    {
        public string GetPrivateCertificate(Context ctx, string appId)
        {
            throw new UnauthorizedAccessException("The sign-in service is not reachable: no certificate for " + appId + ".");
        }
    }
}
