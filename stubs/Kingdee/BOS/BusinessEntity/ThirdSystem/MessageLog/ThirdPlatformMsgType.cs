// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog.ThirdPlatformMsgType: the kind of a logged third-platform message (its FMSGTYPE).
namespace Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog
{
    public enum ThirdPlatformMsgType
    {
        TextCard = 1,
        ChangeTodo = 5
    }
}
