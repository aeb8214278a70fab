// Stand-in for the platform's Kingdee.BOS.Core.Scheduler.BackgroundTaskActionTypeEnum: what a background print task does (t_bos_printtask.FACTIONTYPEID).
namespace Kingdee.BOS.Core.Scheduler
{
    public enum BackgroundTaskActionTypeEnum
    {
        Print = 1,
        NoteExport = 2,
        ListExport = 3
    }
}
