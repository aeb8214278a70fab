// Stand-in for the platform's Kingdee.BOS.Core.Warn.Cycle.IWarnCycle: the run cycle of an alert plan.
namespace Kingdee.BOS.Core.Warn.Cycle
{
    public interface IWarnCycle
    {
    }
}
