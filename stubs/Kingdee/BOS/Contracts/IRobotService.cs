// Stand-in for the platform's Kingdee.BOS.Contracts.IRobotService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface IRobotService
    {
        Kingdee.BOS.BusinessEntity.Robot.RobotTask GetRobotNextTask(Context ctx);

        Kingdee.BOS.BusinessEntity.Robot.RobotTask GetCurrentUserWatingTask(Context ctx);

        bool UptateRobotTaskStatus(Context ctx, long taskId, Kingdee.BOS.Core.Enums.BOSEnums.Enu_RobotTaskStatus status);
    }
}
