/*
 * Reads and saves CRM customer information for a product code through the management center
 * service proxy. Each method builds its own proxy, points it at the configured management site URL
 * and forwards the call, so no proxy or state is shared between calls.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.DataEntity.Entity.Business;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// CRM服务
    /// </summary>
    public class CRMService : ICRMService
    {
        /// <summary>
        /// 获取CRM服务客户信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="productCode">产品编码</param>
        /// <returns></returns>
        public CRMServiceCustInfo GetCRMServiceCust(Kingdee.BOS.Context ctx, string productCode)
        {
            ManagementCenterServiceProxy opsServ = new ManagementCenterServiceProxy();
            // The host must be set before the call; it is read from KDConfiguration.Current on
            // each call rather than cached.
            opsServ.HostURL = KDConfiguration.Current.ManagementSiteUrl;
            // The proxy's result is returned as is, with no check or change here.
            CRMServiceCustInfo custInfo = opsServ.GetCRMCustInfo(productCode);
            return custInfo;
        }

        /// <summary>
        /// 保存CRM服务客户信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="custInfo">CRM服务客户信息</param>
        public void SaveCRMServiceCust(Kingdee.BOS.Context ctx, CRMServiceCustInfo custInfo)
        {
            ManagementCenterServiceProxy opsServ = new ManagementCenterServiceProxy();
            // Same setup as the read path: a new proxy with the configured site URL for every
            // save.
            opsServ.HostURL = KDConfiguration.Current.ManagementSiteUrl;
            opsServ.SaveCRMCustInfo(custInfo);
        }
    }
}
