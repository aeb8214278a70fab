// Stand-in for the platform's Kingdee.BOS.Contracts.StateTracker.IStateTrackerApplyService, a service contract of this library.
namespace Kingdee.BOS.Contracts.StateTracker
{
    public interface IStateTrackerApplyService
    {
    }
}
