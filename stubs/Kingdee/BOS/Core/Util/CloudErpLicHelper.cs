// Stand-in for the platform's Kingdee.BOS.Core.Util.CloudErpLicHelper: the licence cloud, which is not reachable here; its calls are refused.
using System;
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity;

namespace Kingdee.BOS.Core.Util
{
    public static class CloudErpLicHelper
    {
        public static ResultInfo<ProductInstanceInfo> GetProductInstance(Context ctx, string productInstanceId)
        {
            return new ResultInfo<ProductInstanceInfo> { Successful = false, Message = "The licence cloud is not reachable." };
        }

        public static ResultInfo<EnterpriseConfig> GetEnterpriseConfig(string enterpriseId)
        {
            return new ResultInfo<EnterpriseConfig> { Successful = false, Message = "The licence cloud is not reachable." };
        }

        // The members of a product instance, from the licence cloud; it is not reachable, so the answer is a refusal.
        public static ResultInfo<string> GetGroupMember(string productInstanceId)
        {
            return new ResultInfo<string> { Successful = false, Message = "The licence cloud is not reachable." };
        }
    }
}
