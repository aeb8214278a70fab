// Stand-in for the platform's Kingdee.BOS.Core.ExecuteIntervalUnit: the unit of a job's repeat interval; names of one unit share its number.
namespace Kingdee.BOS.Core
{
    public enum ExecuteIntervalUnit
    {
        Min = 0,
        Minute = 0,
        Day = 1,
        Daily = 1,
        Week = 2,
        Weekly = 2,
        Month = 3,
        Monthly = 3,
        Year = 4,
        Corn = 5
    }
}
