// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.BackgroundPrintTaskStatus: the state of a background (or cross-site) print task.
namespace Kingdee.BOS.Core.NotePrint
{
    public enum BackgroundPrintTaskStatus
    {
        Waiting = 0,
        Printing = 1,
        PrintFinish = 2,
        PrintError = 3
    }
}
