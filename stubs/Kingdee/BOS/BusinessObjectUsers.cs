// Stand-in for the platform's Kingdee.BOS.BusinessObjectUsers: the users logged on to the application server; it ends their sessions.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS
{
    public static class BusinessObjectUsers
    {
        // Ends the session of a user token. Sessions are kept by the application server, which is not here, so there is none to end.
        public static void KickOffUser(Context ctx, string userToken, bool isKickOff)
        {
        }
    }
}
