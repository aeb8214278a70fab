// Stand-in for the platform's Kingdee.BOS.BusinessEntity.OSS.Enums.LogType: the kinds of usage log sent to the operation statistics service.
namespace Kingdee.BOS.BusinessEntity.OSS.Enums
{
    public enum LogType
    {
        UserBehavior = 0
    }
}
