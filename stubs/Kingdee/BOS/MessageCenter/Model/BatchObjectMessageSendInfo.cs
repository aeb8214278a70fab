// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.BatchObjectMessageSendInfo: one message about several objects of a form.
namespace Kingdee.BOS.MessageCenter.Model
{
    public class BatchObjectMessageSendInfo : ObjectMessageSendInfo
    {
        public string[] PkIds { get; set; }
    }
}
