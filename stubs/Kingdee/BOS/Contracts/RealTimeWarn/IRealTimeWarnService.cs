// Stand-in for the platform's Kingdee.BOS.Contracts.RealTimeWarn.IRealTimeWarnService, a service contract of this library.
namespace Kingdee.BOS.Contracts.RealTimeWarn
{
    public interface IRealTimeWarnService
    {
    }
}
