// Stand-in for the platform's Kingdee.BOS.Contracts.MainConsole.IUserOftenFuncGroupService, a service contract of this library.
namespace Kingdee.BOS.Contracts.MainConsole
{
    public interface IUserOftenFuncGroupService
    {
    }
}
