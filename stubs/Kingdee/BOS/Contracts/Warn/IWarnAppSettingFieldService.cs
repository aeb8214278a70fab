// Stand-in for the platform's Kingdee.BOS.Contracts.Warn.IWarnAppSettingFieldService, a service contract of this library.
namespace Kingdee.BOS.Contracts.Warn
{
    public interface IWarnAppSettingFieldService
    {
    }
}
