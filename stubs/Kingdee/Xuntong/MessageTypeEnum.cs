// Stand-in for the platform's Kingdee.Xuntong.MessageTypeEnum: the kind of a news message to the mobile chat platform.
namespace Kingdee.Xuntong
{
    public enum MessageTypeEnum
    {
        Url = 0,
        High = 1,
        ZipFile = 2
    }
}
