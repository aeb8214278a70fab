// Stand-in for the platform's Kingdee.BOS.Core.UserSession: facts about the signed-in user's session.
namespace Kingdee.BOS.Core
{
    public static class UserSession
    {
        // The log user (log management only) is a mark of the platform's login; the stand-in's
        // Context carries no such mark, so no user is a log user.
        public static bool IsLogUser(Context ctx)
        {
            return false;
        }
    }
}
