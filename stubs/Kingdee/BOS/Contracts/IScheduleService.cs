// Stand-in for the platform's Kingdee.BOS.Contracts.IScheduleService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core;

    public interface IScheduleService
    {
        void Run(Kingdee.BOS.Context ctx, Schedule schedule);
    }
}
