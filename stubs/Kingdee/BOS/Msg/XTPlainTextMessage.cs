// Stand-in for the platform's Kingdee.BOS.Msg.XTPlainTextMessage: a plain text message to the mobile chat platform.
namespace Kingdee.BOS.Msg
{
    public class XTPlainTextMessage : AbstractXTMessage
    {
        public int Todo { get; set; }

        public string Url { get; set; }

    }
}
