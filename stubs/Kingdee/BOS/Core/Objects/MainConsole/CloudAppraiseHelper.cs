// Stand-in for the platform's Kingdee.BOS.Core.Objects.MainConsole.CloudAppraiseHelper: asks the cloud appraisal service for its invitations; no machine here reaches that service.
namespace Kingdee.BOS.Core.Objects.MainConsole
{
    public static class CloudAppraiseHelper
    {
        // The cloud service is unreachable: no invitation list comes back.
        public static string GetAppraisalinvite(string productInstanceId, string dbId)
        {
            return null;
        }
    }
}
