// Stand-in for the cloud collector of user behaviour (Kingdee.BOS.Contracts.OSS.IOSLogService): the cloud service is not
// reachable here, so no kind of log is collected.
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.BusinessEntity.OSS.Enums;
    using Kingdee.BOS.BusinessEntity.OSS.LogModel;
    using Kingdee.BOS.Contracts.OSS;

    public class OSLogService : IOSLogService
    {
        public bool IsOpen(Context ctx, LogType logType, int behaviorId)
        {
            return false;
        }

        public void Put(Context ctx, UserBehaviorLog log)
        {
        }
    }
}
