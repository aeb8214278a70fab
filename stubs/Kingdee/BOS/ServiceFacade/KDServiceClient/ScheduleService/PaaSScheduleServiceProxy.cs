// Stand-in for the platform's Kingdee.BOS.ServiceFacade.KDServiceClient.ScheduleService.PaaSScheduleServiceProxy: the client of a remote
// compute site, which no machine here runs; it answers as an unreachable site does.
namespace Kingdee.BOS.ServiceFacade.KDServiceClient.ScheduleService
{
    public class PaaSScheduleServiceProxy
    {
        public string HostURL { get; set; }

        public bool IsRemoteServerConnect()
        {
            return false;
        }
    }
}
