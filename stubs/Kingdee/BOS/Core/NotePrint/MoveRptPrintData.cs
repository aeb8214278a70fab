// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.MoveRptPrintData: the pages of one booklet of a move report print.
namespace Kingdee.BOS.Core.NotePrint
{
    public class MoveRptPrintData
    {
        public int RecordId { get; set; }

        public int BookNumber { get; set; }

        public string Title { get; set; }

        public int StartPageNumber { get; set; }

        public int EndPageNumber { get; set; }
    }
}
