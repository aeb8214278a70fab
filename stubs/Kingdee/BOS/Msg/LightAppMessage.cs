// Stand-in for the platform's Kingdee.BOS.Msg.LightAppMessage: a light app notice to the mobile chat platform.
namespace Kingdee.BOS.Msg
{
    public class LightAppMessage : AbstractXTMessage
    {
        public string appId { get; set; }

        public string title { get; set; }

        public string content { get; set; }

        public string url { get; set; }

        public string headImg { get; set; }

        public string itemtitle { get; set; }

        public string sourceId { get; set; }

        public string senderid { get; set; }

        public string isRead { get; set; }

        public string isDo { get; set; }
    }
}
