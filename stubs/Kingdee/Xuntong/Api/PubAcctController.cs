// Stand-in for the platform's Kingdee.Xuntong.Api.PubAcctController: the mobile chat platform's client, which reaches no server here; every push and token request fails as unreachable.
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api
{
    public class PubAcctController
    {
        private readonly IPubAcctConfig config;

        private string refrenceInfo = string.Empty;

        public PubAcctController(IPubAcctConfig config)
        {
            this.config = config;
        }

        public string GetRefrenceInfo()
        {
            return this.refrenceInfo;
        }

        public bool Push(IMessageAdapter adapter, string pubAcctCode, string pubAcctKey)
        {
            return this.Unreachable().IsSuccess;
        }

        public PushResult PushMsg(IMessageAdapter adapter, string pubAcctCode, string pubAcctKey)
        {
            return this.Unreachable();
        }

        public bool PushTextLink(string message, string url, List<string> users, string pubAcctCode, string pubAcctKey, string zip)
        {
            return this.Unreachable().IsSuccess;
        }

        public PushResult GetAccessToken(string appId, string secret, string scope, string serverUrl)
        {
            return this.Unreachable();
        }

        public PushResult GetRefreshToken(string appId, string refreshToken, string scope, string serverUrl)
        {
            return this.Unreachable();
        }

        private PushResult Unreachable()
        {
            this.refrenceInfo = "mobile chat platform unreachable: " + (this.config == null ? string.Empty : this.config.GetYZJUrl());
            return new PushResult { IsSuccess = false, ErrorMsg = this.refrenceInfo };
        }
    }
}
