// Stand-in for the platform's Kingdee.BOS.Contracts.IDCNewService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts
{
    public interface IDCNewService
    {
        bool IsPublicCloud();
    }
}
