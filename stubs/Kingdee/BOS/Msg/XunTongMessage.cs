// Stand-in for the platform's Kingdee.BOS.Msg.XunTongMessage: a link message (optionally a to-do) to the mobile chat platform.
namespace Kingdee.BOS.Msg
{
    public class XunTongMessage : AbstractXTMessage
    {
        public string Title { get; set; }

        public string Date { get; set; }

        public string Url { get; set; }

        public int Todo { get; set; }
    }
}
