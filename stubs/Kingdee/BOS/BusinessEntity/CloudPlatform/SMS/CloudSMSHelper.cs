// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSHelper: the client of the cloud SMS service (signatures, templates). No such service is reachable from here, so every call answers as a failed call.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public static class CloudSMSHelper
    {
        public static ResultInfo<int> CreateSMSModel(CloudSMSModelRequest request)
        {
            return Unreachable<int>();
        }

        public static ResultInfo<CloudSMSSignAndModInfo> CreateSMSSign(CloudSMSCreateRequest request)
        {
            return Unreachable<CloudSMSSignAndModInfo>();
        }

        public static ResultInfo<SignInfo> CreateSMSSignature(CloudSMSSignRequest request)
        {
            return Unreachable<SignInfo>();
        }

        public static ResultInfo<string> UpdateSMSSignature(CloudSMSSignRequest request)
        {
            return Unreachable<string>();
        }

        public static ResultInfo<string> DeleteSMSSign(CloudSMSRequest request, string signId)
        {
            return Unreachable<string>();
        }

        public static ResultInfo<List<CloudSMSSignInfo>> GetSMSSignatureList(CloudSMSRequest request)
        {
            return Unreachable<List<CloudSMSSignInfo>>();
        }

        public static ResultInfo<CloudSMSSignInfo> GetSMSSignature(CloudSMSSigleSignRequest request)
        {
            return Unreachable<CloudSMSSignInfo>();
        }

        public static ResultInfo<List<CloudSMSSignApproveInfo>> GetSMSSignApproveList(CloudSMSRequest request)
        {
            return Unreachable<List<CloudSMSSignApproveInfo>>();
        }

        public static ResultInfo<string> UpdateSMSModel(CloudSMSModelRequest request)
        {
            return Unreachable<string>();
        }

        public static ResultInfo<string> DeleteSMSModel(CloudSMSRequest request, string modelId)
        {
            return Unreachable<string>();
        }

        public static ResultInfo<CloudSMSModelInfo> GetSMSModel(CloudSMSSigleModelRequest request)
        {
            return Unreachable<CloudSMSModelInfo>();
        }

        public static ResultInfo<List<CloudSMSModelInfo>> GetSMSModelList(CloudSMSRequest request)
        {
            return Unreachable<List<CloudSMSModelInfo>>();
        }

        public static ResultInfo<List<CloudSMSModelApproveInfo>> GetSMSModelApproveList(CloudSMSRequest request)
        {
            return Unreachable<List<CloudSMSModelApproveInfo>>();
        }

        public static ResultInfo<object> SyncInitValueToMidServer(Context ctx, CloudSmsSyncInitValueInfo request)
        {
            return Unreachable<object>();
        }

        private static ResultInfo<T> Unreachable<T>()
        {
            return new ResultInfo<T>("The cloud SMS service is not reachable.", default(T), false) { ErrorCode = (int)SMS.ErrorCode.WebException };
        }
    }
}
