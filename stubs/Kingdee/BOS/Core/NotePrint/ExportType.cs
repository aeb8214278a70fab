// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.ExportType: how bills are exported with print templates (passed on as int).
namespace Kingdee.BOS.Core.NotePrint
{
    public enum ExportType
    {
        ByModel = 0
    }
}
