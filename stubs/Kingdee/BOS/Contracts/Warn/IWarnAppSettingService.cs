// Stand-in for the platform's Kingdee.BOS.Contracts.Warn.IWarnAppSettingService, a service contract of this library.
namespace Kingdee.BOS.Contracts.Warn
{
    public interface IWarnAppSettingService
    {
    }
}
