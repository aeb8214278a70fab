// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintValidateInfo: a bill to check before printing, and the checks to skip.
namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintValidateInfo
    {
        public PrintValidateInfo(string id)
        {
            this.ID = id;
        }

        public string ID { get; set; }

        public bool IsIgnorePrintCount { get; set; }

        public bool IsIgnoreCheckApproved { get; set; }

        public int ValidateIgnoreType { get; set; }
    }
}
