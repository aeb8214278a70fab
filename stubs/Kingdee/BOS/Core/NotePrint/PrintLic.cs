// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintLic: the print service's licence kind.
namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintLic
    {
        public PrintLicType LicType { get; set; }
    }
}
