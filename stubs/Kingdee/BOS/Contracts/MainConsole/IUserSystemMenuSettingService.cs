// Stand-in for the platform's Kingdee.BOS.Contracts.MainConsole.IUserSystemMenuSettingService, a service contract of this library.
namespace Kingdee.BOS.Contracts.MainConsole
{
    public interface IUserSystemMenuSettingService
    {
    }
}
