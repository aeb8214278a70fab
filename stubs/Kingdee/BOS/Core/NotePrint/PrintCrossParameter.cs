// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintCrossParameter: a cross-site print task (form, scheme, counts and state).
namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintCrossParameter
    {
        public string PrintCrossId { get; set; }

        public string FormId { get; set; }

        public string SchemeId { get; set; }

        public BackgroundPrintTaskStatus Status { get; set; }

        public int TotalItemCount { get; set; }

        public int ItemCount { get; set; }

        public string ErrorMsg { get; set; }
    }
}
