// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.ExportFileType: the kinds of file a print template exports to (passed on as int).
namespace Kingdee.BOS.Core.NotePrint
{
    public enum ExportFileType
    {
        PDF = 0,
        XLS = 1
    }
}
