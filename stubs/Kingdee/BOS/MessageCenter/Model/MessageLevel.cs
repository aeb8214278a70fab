// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.MessageLevel: how urgent a message-centre message is.
namespace Kingdee.BOS.MessageCenter.Model
{
    public enum MessageLevel
    {
        Low = 0,
        Mid = 1,
        High = 2
    }
}
