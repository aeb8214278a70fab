// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudMidServerSMSHelper: the client of the cloud SMS relay server (set-up and sends). No such server is reachable from here, so every call answers as a failed call.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public static class CloudMidServerSMSHelper
    {
        public static ResultInfo<string> InitCloudInfo(Dictionary<string, string> info)
        {
            return Unreachable<string>();
        }

        public static ResultInfo<string> InitCloudModelInfo(Dictionary<string, string> info)
        {
            return Unreachable<string>();
        }

        public static ResultInfo<string> InitCloudSignInfo(Dictionary<string, string> info)
        {
            return Unreachable<string>();
        }

        public static ResultInfo<string> SendKingdeeSMS(Dictionary<string, string> info)
        {
            return Unreachable<string>();
        }

        private static ResultInfo<T> Unreachable<T>()
        {
            return new ResultInfo<T>("The cloud SMS service is not reachable.", default(T), false) { ErrorCode = (int)SMS.ErrorCode.WebException };
        }
    }
}
