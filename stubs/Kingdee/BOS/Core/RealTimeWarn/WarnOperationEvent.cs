// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.WarnOperationEvent: when in an operation a real-time alert fires.
namespace Kingdee.BOS.Core.RealTimeWarn
{
    public enum WarnOperationEvent
    {
        AfterOpearction = 0,
        After = 0,
        BeforeOpearction = 1,
        EndOperation = 2,
        Add = 3,
        Upd = 4,
        View = 5
    }
}
