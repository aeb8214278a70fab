// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.MessageItemSendResultInfo: the message centre's answer for one message it sent.
namespace Kingdee.BOS.MessageCenter.Model
{
    public class MessageItemSendResultInfo
    {
        // The id of the message created.
        public string Id { get; set; }
    }
}
