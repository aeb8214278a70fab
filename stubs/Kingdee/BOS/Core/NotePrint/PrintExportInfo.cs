// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintExportInfo: a background export of printed notes, as the print task stores it (JSON) for the web layer, which is not part of this library.
namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintExportInfo
    {
    }
}
