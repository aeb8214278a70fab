// Stand-in for the platform's Kingdee.BOS.Contracts.BaseData.IBatchEditService, a service contract of this library.
namespace Kingdee.BOS.Contracts.BaseData
{
    public interface IBatchEditService
    {
    }
}
