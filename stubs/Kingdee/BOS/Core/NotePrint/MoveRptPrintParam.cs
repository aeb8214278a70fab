// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.MoveRptPrintParam: a booklet print of a move report (report, template, pages a booklet, title).
namespace Kingdee.BOS.Core.NotePrint
{
    public class MoveRptPrintParam
    {
        public string FormId { get; set; }

        public string TemplateId { get; set; }

        public int BookPageLimit { get; set; }

        public string TitleExpression { get; set; }

        public string TitlePersistent { get; set; }
    }
}
