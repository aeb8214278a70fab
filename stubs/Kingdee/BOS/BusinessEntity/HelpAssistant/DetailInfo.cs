// Stand-in for the platform's Kingdee.BOS.BusinessEntity.HelpAssistant.DetailInfo: one link or text of a help content block.
namespace Kingdee.BOS.BusinessEntity.HelpAssistant
{
    public class DetailInfo
    {
        public string LinkType { get; set; }

        public string HelpBook { get; set; }

        public string Url { get; set; }

        public string TextTitle { get; set; }

        public string Tag { get; set; }

        public string Pic { get; set; }

        public int Seq { get; set; }
    }
}
