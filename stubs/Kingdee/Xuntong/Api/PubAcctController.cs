// Stand-in for the platform's Kingdee.Xuntong.Api.PubAcctController: the mobile chat platform's client, which reaches no server here; every push and token request fails as unreachable.
using System;
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.Xuntong.Api.Request;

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

        public bool PushSingleText(SingleTextInfo message, string pubAcctCode, string pubAcctKey)
        {
            return this.Unreachable().IsSuccess;
        }

        public PushResult PushTextLink(TextLinkMsg request)
        {
            return this.Unreachable();
        }

        public PushResult PushSingleText(SingleTextMsg request)
        {
            return this.Unreachable();
        }

        public PushResult ChangeTodoMsgStatus(string serverUrl, ChangeTodoMsgStatusMsg request)
        {
            return this.Unreachable();
        }

        public PushResult PushLightAppMsg(LightAppInfoMsg request, string serverUrl)
        {
            return this.Unreachable();
        }

        public NormalResult<object> CheckMsgStatus(string token, string sourceType, string sourceItemId, string openId, string serverUrl)
        {
            PushResult result = this.Unreachable();
            return new NormalResult<object> { success = false, error = result.ErrorMsg, data = string.Empty };
        }

        // The asynchronous pushes answer through the callback, here at once with the failure.
        public void AnsyPushMsg(IMessageAdapter adapter, string pubAcctCode, string pubAcctKey, Action<PushResult> callback)
        {
            Answer(callback);
        }

        public void AnsyPushToDoMessage(XunTongTodoMsg request, string accessToken, Action<PushResult> callback, string serverUrl)
        {
            Answer(callback);
        }

        public void AnsyChangeTodoMsgStatus(ChangeTodoMsgStatusMsg request, string accessToken, Action<PushResult> callback, string serverUrl)
        {
            Answer(callback);
        }

        public void AnsyPushSingleText(SingleTextMsg request, Action<PushResult> callback)
        {
            Answer(callback);
        }

        public void AnsyPushTextLink(TextLinkMsg request, Action<PushResult> callback)
        {
            Answer(callback);
        }

        public void AnsyPushPlainText(PlainTextMsg request, Action<PushResult> callback)
        {
            Answer(callback);
        }

        private void Answer(Action<PushResult> callback)
        {
            PushResult result = this.Unreachable();
            if (callback != null)
            {
                callback(result);
            }
        }

        private PushResult Unreachable()
        {
            this.refrenceInfo = "mobile chat platform unreachable: " + (this.config == null ? string.Empty : this.config.GetYZJUrl());
            return new PushResult { IsSuccess = false, ErrorMsg = this.refrenceInfo };
        }
    }
}
