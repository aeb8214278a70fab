// Stand-in for the platform's Kingdee.BOS.Computing.ComputeStatus: the state of a background task.
namespace Kingdee.BOS.Computing
{
    public enum ComputeStatus
    {
        atWaiting = 0,
        Submitted = 1,
        Cancelled = 2
    }
}
