// Stand-in for the platform's Kingdee.BOS.MC.ServiceFacade.KDServiceClient.ManagementCenterServiceProxy: the client of the management
// centre, which no machine here runs; its calls fail as calls to an unreachable site do.
using System.Net;
using Kingdee.BOS.Cache;

namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    public class ManagementCenterServiceProxy
    {
        public string HostURL { get; set; }

        public bool SaveMDCStart(string dbId, string tenantId)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public string GetManageCenterId()
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public Kingdee.BOS.ProductModel.Sms.SmsInitRltModel InitSmsInfo(Kingdee.BOS.ProductModel.Sms.InitSmsModel model)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public Kingdee.BOS.ProductModel.Sms.PrepareSendSmsInfo GetPrepareSmsCount(string tenantId, int preSendCount)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public int GetSMSCount(string tenantId)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public bool SetSMSCount(string tenantId, int addCount)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public System.Collections.Generic.List<Kingdee.BOS.DataCenterInfo.AbstarctDataCenterInfo> GetDataCenterList(Context.DataBaseCategory category, string productCode, string filter)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public Kingdee.BOS.ProductModel.Sms.SmsCntInfoSync GetSyncToBusinessWebsiteInfo(string tenantId, string dbId)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public Kingdee.BOS.DataEntity.Entity.Business.CRMServiceCustInfo GetCRMCustInfo(string productCode)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public void SaveCRMCustInfo(Kingdee.BOS.DataEntity.Entity.Business.CRMServiceCustInfo custInfo)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public ClientMcInfo GetMCTenantInfo(string dbId)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public void NoticeMcToUpdateCache(UpdateCacheObject cacheItem)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public string GetFormTypeVersionFromMCAppCache(string areaCacheKey, string formId, int modelTypeId)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        public void UpdateFormTypeVersion2MCAppCache(MetaVersionCacheParam param)
        {
            throw new WebException("The management centre is not reachable: " + this.HostURL, WebExceptionStatus.ConnectFailure);
        }

        // The call ends at once, unsuccessful, as against an unreachable site.
        public void GetMetaCacheFromMCByAsync(string areaKey, System.Action<MCAsynResult<System.Collections.Generic.Dictionary<string, string>>> callback, System.Collections.Generic.Dictionary<string, string> versions)
        {
            if (callback != null)
            {
                callback(new MCAsynResult<System.Collections.Generic.Dictionary<string, string>> { Successful = false, Message = "The management centre is not reachable: " + this.HostURL });
            }
        }
    }
}
