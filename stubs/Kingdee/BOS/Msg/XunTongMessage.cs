// Stand-in for the platform's Kingdee.BOS.Msg.XunTongMessage: a link message (optionally a to-do) to the mobile chat platform.
namespace Kingdee.BOS.Msg
{
    public class XunTongMessage : AbstractXTMessage
    {
        public string Html { get; set; }

        public Kingdee.BOS.Msg.UnifiedProcessModel.ToDoData toDoData { get; set; }

        public ExtendFields extendFields { get; set; }

        public bool IsSync { get; set; }

        public string Name { get; set; }

        public string PKValue { get; set; }

        public string PassUrl { get; set; }

        public string Pic { get; set; }

        public string TagId { get; set; }

        public string headImg { get; set; }

        public string itemtitle { get; set; }

        public string Title { get; set; }

        public string Date { get; set; }

        public string Url { get; set; }

        public int Todo { get; set; }
    }
}
