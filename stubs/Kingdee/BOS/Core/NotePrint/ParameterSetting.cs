// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.ParameterSetting: a form's note print parameters (paper, margins, batching).
namespace Kingdee.BOS.Core.NotePrint
{
    public class ParameterSetting
    {
        public bool ListSetPrintNumber { get; set; }

        public bool ShowSelectTemplate { get; set; }

        public bool IsSingleBillPrint;

        public bool MultTemplatePrintByBill;

        // A bill matched by one advanced setting's filter is not printed again by later ones.
        public bool PrintFirstFilter;

        public int BatchPrintPageCount;

        public int MarginTop;

        public int MarginBottom;

        public int MarginLeft;

        public int MarginRight;

        public string PaperOrientation { get; set; }

        public string PaperType { get; set; }

        public int PaperWidth;

        public int PaperHeight;
    }
}
