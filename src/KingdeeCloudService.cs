/*
 * Looks up, per database and product instance, whether registered users must activate by email. It
 * fetches the product instance to find its enterprise id, then that enterprise's config, and
 * returns its need_email value. Results are cached under the database id, so later calls for the
 * same instance skip both remote lookups.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core
{
    public class KingdeeCloudService : IKingdeeCloudService
    {
        public ResultInfo<int> GetRegUserActivateType(Context ctx, string productInstanceId)
        {
            //考虑ProductInstanceId跨账套调用，加上账套号
            string cacheName = "KingdeeCloudService";

            ResultInfo<int> cachObj = CacheUtil.GetCache(ctx.DBId, cacheName, productInstanceId) as ResultInfo<int>;
            if (cachObj != null)
            {
                return cachObj;
            }

            // Starts as unsuccessful with value 0. This failed result is cached as well, so a
            // failed lookup is not retried while its cache entry remains.
            ResultInfo<int> result = new ResultInfo<int>(string.Empty, 0, false);


            string enterpriseId = null;
            ResultInfo<ProductInstanceInfo> productResult = CloudErpLicHelper.GetProductInstance(ctx, productInstanceId);
            if (productResult.Successful)
            {
                enterpriseId = productResult.Result.data.tid;

                ResultInfo<EnterpriseConfig> enterpriseConfigResult = CloudErpLicHelper.GetEnterpriseConfig(enterpriseId);
                if (enterpriseConfigResult.Successful)
                {
                    var newEnterpriseConfig = enterpriseConfigResult.Result;
                    if (newEnterpriseConfig.data != null)
                    {
                        result.Successful = true;
                        result.Result = newEnterpriseConfig.data.need_email;
                    }
                }
            }
            CacheUtil.SetCache(ctx.DBId, cacheName, productInstanceId, result);
            return result;
        }
    }
}
