// Stand-in for the platform's Kingdee.BOS.Msg.XTSingleTextMessage: a message with a title and a link to the mobile chat platform.
namespace Kingdee.BOS.Msg
{
    public class XTSingleTextMessage : AbstractXTMessage
    {
        public int Todo { get; set; }

        public string Zip { get; set; }

        public string Title { get; set; }

        public string Date { get; set; }

        public string Url { get; set; }
    }
}
