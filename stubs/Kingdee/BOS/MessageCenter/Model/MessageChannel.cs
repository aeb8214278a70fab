// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.MessageChannel: the channels the message centre delivers on.
namespace Kingdee.BOS.MessageCenter.Model
{
    public enum MessageChannel
    {
        Inner = 1,
        LightApp = 2
    }
}
