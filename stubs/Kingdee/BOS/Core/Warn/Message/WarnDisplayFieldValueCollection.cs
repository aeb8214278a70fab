// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnDisplayFieldValueCollection: one shown alert message with its column values (JSON).
namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnDisplayFieldValueCollection
    {
        public string Data { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public int ProcessStatus { get; set; }

        public string MessageID { get; set; }

        public string FidMsgID { get; set; }
    }
}
