// Stand-in for the platform's Kingdee.BOS.Contracts.IScheduleBusinessService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core;
    using System.Collections.Generic;

    public interface IScheduleBusinessService
    {
        void Initialize(Context ctx);
        IList<Schedule> GetAllScheduleList(Context ctx);
        void UpdateScheduleStatus(Context ctx, string scheduleId, ScheduleStatus status);
    }
}
