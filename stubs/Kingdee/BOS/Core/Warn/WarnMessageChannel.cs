// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnMessageChannel: the channels an alert message is sent through; older names share the number of the channel they mean.
namespace Kingdee.BOS.Core.Warn
{
    public enum WarnMessageChannel
    {
        SystemMessageChannel = 0,
        KDMessage = 0,
        LightAppChannel = 1,
        Link100 = 1,
        XunTongMessageChannel = 2,
        XunTongChannel = 2,
        MobileMessageChannel = 3,
        ShortMessage = 3,
        EmailMessageChannel = 4,
        Mail = 4,
        DisplayChannel = 5,
        NormalMessageBus = 5,
        WarnCardChannel = 6,
        WeiXin = 6,
        QywxDdChannel = 7,
        QyWeiXinAndDingtalks = 7
    }
}
