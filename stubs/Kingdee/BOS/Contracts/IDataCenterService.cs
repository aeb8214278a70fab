// Stand-in for the platform's Kingdee.BOS.Contracts.IDataCenterService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts
{
    public interface IDataCenterService
    {
        Context GetManagementDataCenterContext();

        Context GetDataCenterContextByID(string dbId);

        bool IsDeployAsPublicCloud(Context ctx);

        string GetProductCustomName(Context ctx);

        Kingdee.BOS.ProductModel.KDSimpleProduct GetSimpleProductInfo(Context ctx);

        Kingdee.BOS.ProductModel.KDProduct GetProductModel(Context ctx);

        void GetDataCenterProductInfo(Context ctx);

        string GetProductVersion(Context ctx);

        // The business data centre of that database id.
        Kingdee.BOS.DataCenterInfo.IDataCenterInfo GetBusinessDataCenterInfo(string dbId);
    }
}
