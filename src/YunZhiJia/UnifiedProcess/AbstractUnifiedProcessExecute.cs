/*
 * Sends one unified to-do request to the YunZhiJia flow-center gateway and turns the JSON reply
 * into a UnifiedProcessResult. Each subclass supplies only the API path and the payload type.
 * Execute runs a fixed sequence: an optional enable check, CheckData, filling a missing AppId,
 * getting a token for that AppId, filling a missing Eid, then an HTTP POST of the serialized
 * input. The input object is shared state: the constructor strips its OriginalData and Execute may
 * write AppId and Eid into it, so GetLogData later logs the payload as it was sent.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Text;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    /// <summary>
    ///  跟云之家统一待办相关的抽像类
    /// </summary>
    /// <typeparam name="InParType">输入参数 UnifiedProcessBaseData的派生数据自定义类</typeparam>
    /// <typeparam name="OutParType">标准的输出对象，是统一的，都是字符串</typeparam>
    public abstract class AbstractUnifiedProcessExecute<InParType, OutParType>
          : IUnifiedProcessExecute<InParType, OutParType>
        where InParType : UnifiedProcessBaseData
    {
        /// <summary>
        /// Used only when the input arrives with an empty AppId.
        /// </summary>
        private const string DEFAULT_APPID = "10681";    // 默认的AppId为整个统一待办处理接口应用
        private const string ACCESS_TOKEN_ON_URL_KEY = "accessToken";

        private readonly InParType _inputData;
        private object _bosOriginalData;    // 兼容个性化开发的BOS的数据
        private bool _isContorlByUnifiedStart;  // 是否要受统一待办启用状态控制

        /// <summary>
        /// Execute appends "accessToken=value" straight after this path, so each override must end
        /// with "?", as every derived class here does.
        /// </summary>
        protected abstract string GetApiPath { get; }

        public AbstractUnifiedProcessExecute(InParType inPutData, bool isContorlByUnifiedStart = false)
        {
            this._inputData = inPutData;
            this._bosOriginalData = inPutData.OriginalData;

            // The BOS data is kept aside and cleared on the caller's own object, so it stays out
            // of the posted JSON but GetLogData can still log it.
            this._inputData.OriginalData = null;
            this._isContorlByUnifiedStart = isContorlByUnifiedStart;
        }

        public UnifiedProcessResult<OutParType> Execute(Context ctx)
        {
            UnifiedProcessResult<OutParType> outData = null;

            #region 是否统一待办启用
            // When the flag is set and the unified process is not started, no token is fetched and
            // nothing is posted.
            if (this._isContorlByUnifiedStart)
            {
                var unifiedProcessService = ServiceFactory.GetService<IYunZhiJiaService>(ctx);
                var isStartUnifiedProcess = unifiedProcessService.IsStartUnifiedProcess(ctx);
                if (!isStartUnifiedProcess)
                {
                    outData = new UnifiedProcessResult<OutParType>(false);
                    outData.Error = "yunzhjia unified process not start";
                    return outData;
                }
            }
            #endregion

            // Validation runs before defaults are filled in, so a CheckData override sees AppId
            // and Eid exactly as the caller supplied them.
            var errorInfo = this.CheckData();
            if (!string.IsNullOrEmpty(errorInfo))
            {
                outData = new UnifiedProcessResult<OutParType>(false);
                outData.Error = errorInfo;
                return outData;
            }

            // 动态对数据进行调整
            this.SetAppId();

            // 获取accessToken
            var accessToken = GetAccessToken(ctx);
            // SetAppId must run before this, because the token is requested for the input's AppId.
            if (string.IsNullOrEmpty(accessToken))
            {
                outData = new UnifiedProcessResult<OutParType>(false);
                outData.Error = "acctoken is empty";
                return outData;
            }

            // 动态赋值Eid
            SetEid(ctx);

            // Example: base "abc" and path "gateway/flowcenter/native/init?" with token "xyz" give
            // "abc/gateway/flowcenter/native/init?accessToken=xyz".
            var requestUrl = this.GeYZJtDomainURl() + this.GetApiPath;  // 请求URL
            requestUrl += string.Format("{0}={1}", ACCESS_TOKEN_ON_URL_KEY, accessToken);

            var postContent = this.GetContentBytes();
            var responseContent = RequestUtility.HttpPost(requestUrl, postContent, "application/json", 0);

            // 返回执行结果
            outData = JsonConvert.DeserializeObject<UnifiedProcessResult<OutParType>>(responseContent);
            return outData;
        }

        /// <summary>
        /// Combines the caller's outcome with the stored input. Called after Execute, it records
        /// the AppId and Eid that were actually sent.
        /// </summary>
        public ErrorLogMessage GetLogData(UnifiedProcesssLog logData)
        {
            var log = new ErrorLogMessage();

            log.isSuccess = logData.IsSccess;
            log.msgSource = this._inputData.MsgSource;
            log.msgSummary = this._inputData.MsgSummary;
            log.id = (int)this._inputData.kDMsgId;
            log.msgtime = DateTime.Now;
            log.msgType = logData.MsgType;
            log.msgBody = JsonUtil.Serialize(this._inputData, true);
            log.errorInfo = logData.ErroInfo;

            if (this._bosOriginalData != null)
            {
                log.OriginalData = JsonUtil.Serialize(this._bosOriginalData, true);
            }

            return log;
        }

        #region About UnifiedProcessExecute
        /// <summary>
        /// A non-empty return makes Execute fail with that text before any token or HTTP call. The
        /// base accepts every input.
        /// </summary>
        protected virtual string CheckData()
        {
            return string.Empty;
        }

        protected virtual string GetAccessToken(Context ctx)
        {
            var accessTokenService = ServiceFactory.GetService<IYunZhiJiaAccessService>(ctx);
            var accessTokenResult = accessTokenService.GetAccessToken(ctx, this._inputData.AppId, BOS.BusinessEntity.YunZhiJia.ScopeType.Notice);
            if (!accessTokenResult.success)
            {
                var errorMsg = string.Format("token is empty, appid = {0}, inp = {1} ", this._inputData.AppId, JsonConvert.SerializeObject(accessTokenResult));
                errorMsg += " || " + string.Format("type = {0}, GetAccessToken", this.GetType().ToString());

                Logger.Error("AbstractUnifiedProcessExecute.GetAccessToken", errorMsg, null);
            }

            // On failure the details are already logged. The empty string makes Execute report
            // "acctoken is empty".
            return accessTokenResult.success == false ? "" : accessTokenResult.data.accessToken;
        }

        private byte[] GetContentBytes()
        {
            var content = JsonConvert.SerializeObject(this._inputData);
            return System.Text.Encoding.UTF8.GetBytes(content);
        }

        private string GeYZJtDomainURl()
        {
            // Ensures the base ends with a slash: "abc" becomes "abc/", while "abc/" is kept as it
            // is.
            var url = KDConfiguration.Current.YunZhiJiaPathUrl;
            if (url.EndsWith("/"))
            {
                return url;
            }
            else
            {
                return url + "/";
            }
        }
        #endregion

        #region private function
        /// <summary>
        /// 动态赋值Eid
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        private void SetEid(Context ctx)
        {
            // An Eid given by the caller is kept. Only an empty one is replaced with FEID from the
            // BOS_XunTongConfig system parameter.
            if (!string.IsNullOrEmpty(this._inputData.Eid))
            {
                return;
            }

            var obj = ServiceFactory.GetSystemParameterService(ctx).Load(ctx, 0, 0, "BOS_XunTongConfig", 0, false);
            this._inputData.Eid = ObjectUtils.GetString(obj["FEID"]);
        }

        /// <summary>
        /// AppId为空时设置为默认值
        /// </summary>
        private void SetAppId()
        {
            if (!string.IsNullOrEmpty(this._inputData.AppId))
            {
                return;
            }

            this._inputData.AppId = DEFAULT_APPID;
        }
        #endregion
    }
}
