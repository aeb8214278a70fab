// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.ValidationResult: the outcome of checking a bill's print settings.
namespace Kingdee.BOS.Core.NotePrint
{
    public class ValidationResult
    {
        public string Message { get; set; }

        // A check that fails sets the message.
        public bool IsSuccess
        {
            get { return string.IsNullOrEmpty(this.Message); }
        }

        public string BillId { get; set; }

        public string BillTypeId { get; set; }

        public string DocStatus { get; set; }

        public string BillNo { get; set; }

        public bool IsControlPrintCount { get; set; }

        public int MaxPrintCount { get; set; }

        public int PrintedCount { get; set; }

        public int ValidateIgnoreType { get; set; }
    }
}
