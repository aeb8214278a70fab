// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.TimeUnit: the unit of a password policy's unlock delay.
namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public enum TimeUnit
    {
        Minutes = 0,
        Hours = 1,
        Days = 2
    }
}
