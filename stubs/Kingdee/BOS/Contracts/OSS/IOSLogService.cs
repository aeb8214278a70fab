// Stand-in for the platform's Kingdee.BOS.Contracts.OSS.IOSLogService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts.OSS
{
    public interface IOSLogService
    {
        // Whether that kind of log (and event) is collected.
        bool IsOpen(Context ctx, BusinessEntity.OSS.Enums.LogType logType, int behaviorId);

        void Put(Context ctx, BusinessEntity.OSS.LogModel.UserBehaviorLog log);
    }
}
