// Stand-in for the platform's Kingdee.BOS.Contracts.IKingdeeCloudService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.BusinessEntity;

    public interface IKingdeeCloudService
    {
        ResultInfo<int> GetRegUserActivateType(Context ctx, string productInstanceId);
    }
}
