// Stand-in for the platform's Kingdee.BOS.Contracts.DynamicService.IDynamiceServiceModelManager, a service contract of this library.
namespace Kingdee.BOS.Contracts.DynamicService
{
    public interface IDynamiceServiceModelManager
    {
    }
}
