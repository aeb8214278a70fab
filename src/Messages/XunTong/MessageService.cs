/*
 * Pushes XunTong messages to users through a public account. Send is the silent path: it skips
 * null input, sends only when the integration is bound, and writes exceptions to the business log.
 * SendMessage returns an XTSendResult and requires the message to carry users, account code and
 * key. Both first run InitXunTongConfig, which fills the fields later read by URL rebuilding and
 * PubAcctConfig, then build content with MessageBuilder, wrap it in SimpleNewsAdapter, push
 * through PubAcctController and log the outcome.
 */
using Kingdee.BOS;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Util;
using Kingdee.Xuntong.Api;
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Msg;
using System.Collections.Generic;
using Kingdee.Xuntong;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    /// <summary>
    /// 讯通消息服务
    /// </summary>
    internal class MessageService : AppServerObject
    {
        /// <summary>
        /// Handed to PubAcctConfig as a fallback source for the enterprise id and key file name.
        /// </summary>
        DynamicObject _xunTongSettingObject;
        /// <summary>
        /// Loaded anew by InitXunTongConfig on every send; may have FEnabled forced off when its
        /// FDBID names another database.
        /// </summary>
        DynamicObject _xunTongConfig;
        /// <summary>
        /// Stays false when the config type lacks FIsPrivate; bool.TryParse also leaves it false
        /// when the stored text does not parse.
        /// </summary>
        bool _isPrivate = false;
        bool _isNotRebuildTransferUrl = false;
        /// <summary>
        /// Stays null unless the config type defines FCloudServiceHost, in which case a null value
        /// becomes "".
        /// </summary>
        string _cloudServiceHost;

        internal MessageService(Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// 消息推送
        /// </summary>
        /// <param name="message"></param>
        public void Send(XunTongMessage message, List<string> users, string sPubAcctCode = "", string sPubAcctKey = "")
        {
            // Null input returns without error; the debug line is written only when
            // IsShowAllXTMessage is on.
            if (message == null)
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Debug("XT BOS", "message is null");
                }
                return;
            }

            if (users == null || users.Count == 0)
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Debug("XT BOS", "user count equal 0 or null");
                }
                return;
            }

            // Any exception from loading config or sending is caught and recorded in the business
            // log under the message's PK, so callers of Send never see a failure.
            try
            {
                InitXunTongConfig();
                // When the integration is not bound, nothing is sent and nothing is logged.
                if (XTUtils.IsBindXunTong(base.Context, _xunTongConfig))
                {
                    DoSend(message, users, sPubAcctCode, sPubAcctKey);
                }
            }
            catch (Exception ex)
            {
                ILogService logSrv = ServiceHelper.GetService<ILogService>();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(ex.Message);
                // Message is known to be non-null here because of the early return above.
                LogObject logObj = new LogObject
                {
                    Description = sb.ToString(),
                    Environment = OperatingEnvironment.JDXT,
                    ObjectTypeId = "BOS_XunTongMessage",
                    OperateName = ResManager.LoadKDString("推送讯通消息", "002525030026642", SubSystemType.BOS),
                    pkValue = message.PKValue
                };
                logSrv.WriteLog(base.Context, logObj);
            }
        }

        /// <summary>
        /// Re-checks its inputs and throws instead of returning quietly, because it is only meant
        /// to run behind Send's checks.
        /// </summary>
        private void DoSend(XunTongMessage message, List<string> users, string sPubAcctCode = "", string sPubAcctKey = "")
        {
            if (message == null)
            {
                throw new ArgumentNullException("message is null");
            }

            if (users == null || users.Count == 0)
            {
                throw new ArgumentNullException("users is null");
            }

            string pubAcctCode = string.Empty;
            //讯通账户名称
            Dictionary<string, string> dictWorkFlow = new Dictionary<string, string>();
            // An explicit account code wins; otherwise code and key both come from the stored
            // public-account record. If a code is passed but no key, dictWorkFlow stays empty and
            // the key resolves to "".
            if (sPubAcctCode != string.Empty && sPubAcctCode.Trim().Length > 0)
            {
                pubAcctCode = sPubAcctCode;
            }
            else
            {
                dictWorkFlow = this.GetWorkFlowAcctCode();
                pubAcctCode = GetAcctCode(dictWorkFlow);
            }

            string pubAcctKey = string.Empty;
            if (sPubAcctKey != string.Empty && sPubAcctKey.Trim().Length > 0)
            {
                pubAcctKey =sPubAcctKey;
            }
            else
            {
                pubAcctKey = GetAcctKey(dictWorkFlow);
            }

            var title = message.Title;
            // Rebuilds the URL with the database id and host settings; the title goes by ref and
            // may be changed by the helper, so it is written back to the message before building
            // content.
            message.Url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(base.Context, message.Url, _cloudServiceHost, message.AppId, _isPrivate, _isNotRebuildTransferUrl, ref title); 
            message.Title = title;
            
            // PubAcctConfig throws when the loaded config is null, which Send's catch then logs.
            IPubAcctConfig config = new PubAcctConfig(_xunTongConfig);
            (config as PubAcctConfig).XunTongSettingObject = _xunTongSettingObject;

            // The local server directory doubles as the temp folder where a zip built from HTML is
            // written.
            var msg = new MessageBuilder(message, config.GetLocalServerDir());
            var content = msg.GetMessage();
            DateTime updateTime = DateTime.Now;
            MessageModelEnum messageModel = MessageModelEnum.Txt;
            // The "pic" key exists only when the message has a non-blank picture, so this picks
            // the image model exactly in that case.
            if (content.ContainsKey("pic"))
            {
                messageModel = MessageModelEnum.Image;
            }
            var adapter = new SimpleNewsAdapter(msg.MessageTypeEnum, messageModel, content, users, updateTime);

            PubAcctController pubAcctController = new PubAcctController(config);
            // Push reports only success or failure; failure details come from GetRefrenceInfo and
            // go to both the debug log and the business log.
            var pushResult = pubAcctController.Push(adapter, pubAcctCode, pubAcctKey);
            
            if (pushResult)
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Debug("XT BOS", String.Format("sucess PKValue:{0} msgSummary:{1} TodoMsgIds:{2}", message.PKValue, message.msgSummary, message.TodoMsgIds));
                }

                ILogService logSrv = ServiceHelper.GetService<ILogService>();
                LogObject logObj = new LogObject
                {
                    Description = String.Format(ResManager.LoadKDString("发送消息成功,消息内码{0}", "002002030035882", SubSystemType.BOS), message.PKValue),
                    Environment = OperatingEnvironment.JDXT,
                    ObjectTypeId = "BOS_XunTongMessage",
                    OperateName = ResManager.LoadKDString("推送讯通消息", "002525030026642", SubSystemType.BOS),
                    pkValue = message.PKValue
                };
                logSrv.WriteLog(base.Context, logObj);
            }
            else
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Debug("XT BOS", ResManager.LoadKDString("发送失败 ", "002002030026888", SubSystemType.BOS) + pubAcctCode + " "
                        + pubAcctController.GetRefrenceInfo() + " " + message.PKValue);
                }
                ILogService logSrv = ServiceHelper.GetService<ILogService>();
                LogObject logObj = new LogObject
                {
                    Description = String.Format(ResManager.LoadKDString("发送失败,消息内码:{0} 失败原因:{1}",
                    "002002030036948", SubSystemType.BOS), message.PKValue, (pubAcctController.GetRefrenceInfo())),
                    Environment = OperatingEnvironment.JDXT,
                    ObjectTypeId = "BOS_XunTongMessage",
                    OperateName = ResManager.LoadKDString("推送讯通消息", "002525030026642", SubSystemType.BOS),
                    pkValue = message.PKValue
                };
                logSrv.WriteLog(base.Context, logObj);
            }

        }

        /// <summary>
        /// Uses ctx for URL rebuilding and the XunTong log helpers but base.Context for config and
        /// the business log. Validation failures return a result with IsSuccess false and a short
        /// Msg rather than throwing.
        /// </summary>
        public XTSendResult SendMessage(Context ctx, XunTongMessage message)
        {
            var sendResult = new XTSendResult();
            sendResult.IsSuccess = false;

            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(message, "SendPlainTextMessage");
            }
            var pubAcctCode = message.PubAcctCode;
            var pubAcctKey = message.PubAcctKey;
            // Checks run in order users, code, key, so only the first missing item is reported.
            if (message.Users == null || message.Users.Count == 0)
            {
                sendResult.Msg = "users is null";
                return sendResult;
            }
            if (string.IsNullOrEmpty(message.PubAcctCode))
            {
                sendResult.Msg = "pubAcctCode is null";
                return sendResult;
            }
            if (string.IsNullOrEmpty(message.PubAcctKey))
            {
                sendResult.Msg = "pubAcctKey is null";
                return sendResult;
            }
            try
            {
                InitXunTongConfig();
                IPubAcctConfig config = new PubAcctConfig(_xunTongConfig);
                (config as PubAcctConfig).XunTongSettingObject = _xunTongSettingObject;

                var text = message.Text;
                // Unlike DoSend, this path passes the text, not the title, by ref to the URL
                // helper and writes it back.
                message.Url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, message.Url, _cloudServiceHost, message.AppId, _isPrivate, _isNotRebuildTransferUrl, ref text); 
                message.Text = text;

                var msg = new MessageBuilder(message, config.GetLocalServerDir());

                var content = msg.GetMessage();
                DateTime updateTime = DateTime.Now;
                MessageModelEnum messageModel = MessageModelEnum.Txt;

                if (content.ContainsKey("pic"))
                {
                    messageModel = MessageModelEnum.Image;
                }
                //专业版支持业务中心私有化部署
                if (_isPrivate)
                {
                    bool isSupportPirvate = _isPrivate;
                    if (isSupportPirvate && message.Todo == 1)
                    {
                        content.Add("todoPriStatus", "undo");
                    }
                }
                var adapter = new SimpleNewsAdapter(msg.MessageTypeEnum, messageModel, content, message.Users, updateTime);
                PubAcctController accountController = new PubAcctController(config);
                //控制本次发送信息是否log*bug99262
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog("begin Sendmessage", "SendMessage");
                }

                // Success, data and body info come from the push result; an exception after this
                // point keeps IsSuccess as already set here while Msg holds the exception text.
                var pushResult = accountController.PushMsg(adapter, pubAcctCode, pubAcctKey);
                sendResult.Data = pushResult.Data;
                sendResult.IsSuccess = pushResult.IsSuccess;

                // Computed before branching so both the error log and the general XunTong log
                // record the same message kind.
                var yzjMsgType = GetYZJMsgType(message, msg.MessageTypeEnum);

                if (pushResult.IsSuccess)
                {
                    ILogService logSrv = ServiceHelper.GetService<ILogService>();
                    LogObject logObj = new LogObject
                    {
                        Description = String.Format(ResManager.LoadKDString("发送消息成功,消息内码{0}", "002002030035882", SubSystemType.BOS), message.PKValue),
                        Environment = OperatingEnvironment.JDXT,
                        ObjectTypeId = "BOS_XunTongMessage",
                        OperateName = ResManager.LoadKDString("推送讯通消息", "002525030026642", SubSystemType.BOS),
                        pkValue = message.PKValue
                    };
                    logSrv.WriteLog(base.Context, logObj);

                    sendResult.Msg = pushResult.ErrorMsg;
                    sendResult.MsgId = pushResult.MsgId;
                    sendResult.BodyInfo = pushResult.BodyInfo;

                    if (ObjectUtils.IsNullOrEmpty(message.TodoMsgIds))  //header中获取的信总业务msgId
                    {
                        message.TodoMsgIds = pushResult.MsgId;
                    }
                }
                else
                {
                    sendResult.Msg = pushResult.ErrorMsg;
                    sendResult.BodyInfo = pushResult.BodyInfo;

                    // The error record is saved in addition to the general log entry written after
                    // this branch for both outcomes.
                    XuntongLogHelper.SaveErrorLogInfo(ctx, message, sendResult, yzjMsgType);
                    if (KDConfiguration.Current.IsShowAllXTMessage)
                    {
                        Logger.Debug("XT BOS", ResManager.LoadKDString("发送失败 ", "002002030026888", SubSystemType.BOS) + pubAcctCode + " "
                        + pushResult.ErrorMsg + " " + message.PKValue);
                    }
                    ILogService logSrv = ServiceHelper.GetService<ILogService>();
                    LogObject logObj = new LogObject
                    {
                        Description = string.Format(ResManager.LoadKDString("发送失败,消息内码:{0} 失败原因:{1}",
                        "002002030036948", SubSystemType.BOS), message.PKValue, (accountController.GetRefrenceInfo())),
                        Environment = OperatingEnvironment.JDXT,
                        ObjectTypeId = "BOS_XunTongMessage",
                        OperateName = ResManager.LoadKDString("推送讯通消息", "002525030026642", SubSystemType.BOS),
                        pkValue = message.PKValue
                    };
                    logSrv.WriteLog(base.Context, logObj);
                }
                // Runs for success and failure alike, but is skipped when an exception was thrown
                // earlier.
                XuntongLogHelper.SaveXunTongLogInfo(ctx, message, sendResult, yzjMsgType);
            }
            catch (Exception ex)
            {
                sendResult.Msg = ex.Message;
                Logger.Error("xuntong SendMessage", ex.Message, ex);
            }
            finally
            {
                // The finally block logs the final result even after an exception, when verbose
                // XunTong logging is on.
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog(sendResult, "SendMessage");
                }
            }
            return sendResult;
        }

        private XTMsgType GetYZJMsgType(XunTongMessage message, MessageTypeEnum msgTypeEnum)
        {
            XTMsgType yzjMsgType = XTMsgType.Common;
            if (message.Todo == 1)
            {
                yzjMsgType = XTMsgType.ToDo;
            }
            else if (msgTypeEnum == MessageTypeEnum.Url)
            {
                yzjMsgType = XTMsgType.App;
            }
            return yzjMsgType;
        }

        /// <summary>
        /// 获取公共账号
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetWorkFlowAcctCode()
        {
            // Loads the BOS_PublicAccount record with key 100; if none exists the dictionary stays
            // empty and code and key both resolve to "".
            Dictionary<string, string> mapObj = new Dictionary<string, string>();
            MetaDataService metaDataService = new MetaDataService();
            FormMetadata meta = metaDataService.Load(base.Context, "BOS_PublicAccount", true) as FormMetadata;

            BusinessDataReader dataReader = new BusinessDataReader(base.Context);
            object pkValue = 100;

            DynamicObject dyn = dataReader.LoadSingle(pkValue, meta.BusinessInfo.GetDynamicObjectType(), false, null);
            if (dyn != null)
            {
                // ToString is called on AccountID and AccountKey as stored, with no blank check.
                mapObj.Add("FAcctCode", dyn["AccountID"].ToString());
                mapObj.Add("FAcctKey", dyn["AccountKey"].ToString());
            }

            return mapObj;
        }

        /// <summary>
        /// 获取AcctCode
        /// </summary>
        /// <returns></returns>
        private string GetAcctCode(Dictionary<string, string> dictWorkFlow)
        {
            // Returns "" when the key is missing, which is always the case for the empty
            // dictionary DoSend creates when an explicit code is passed.
            if (dictWorkFlow.ContainsKey("FAcctCode"))
            {
                return dictWorkFlow["FAcctCode"];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取AcctKey
        /// </summary>
        /// <returns></returns>
        private string GetAcctKey(Dictionary<string, string> dictWorkFlow)
        {
            if (dictWorkFlow.ContainsKey("FAcctKey"))
            {
                return dictWorkFlow["FAcctKey"];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取讯通帐套的集成参数
        /// </summary>
        private void InitXunTongConfig()
        {
            // Reloads the BOS_XunTongConfig parameter on every call. If its FDBID is set and
            // differs from the current database id, FEnabled is set false on the loaded object,
            // which binding checks and GetEnabled then see. Optional flags are read only when the
            // object's type defines them.
            SystemParameterService syservice = new SystemParameterService();
            this._xunTongConfig = syservice.Load(base.Context, 0, 0, "BOS_XunTongConfig", 0, true);
            object fDBID = ObjectUtils.IsNullOrEmpty(this._xunTongConfig) ? null : this._xunTongConfig["FDBID"];

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fDBID) == false && !base.Context.DBId.Equals(fDBID))
            {
                this._xunTongConfig["FEnabled"] = false;
            }

            if (this._xunTongConfig != null && this._xunTongConfig.DynamicObjectType != null && this._xunTongConfig.DynamicObjectType.Properties != null)
            {
                if (this._xunTongConfig.DynamicObjectType.Properties.ContainsKey("FIsPrivate"))
                {
                    bool.TryParse(this._xunTongConfig["FIsPrivate"].ToString(), out _isPrivate);
                }
                if (this._xunTongConfig.DynamicObjectType.Properties.ContainsKey("FCloudServiceHost"))
                {
                    _cloudServiceHost = (this._xunTongConfig["FCloudServiceHost"] ?? "").ToString();
                }
                if (this._xunTongConfig.DynamicObjectType.Properties.ContainsKey("FNotRebuildTransferUrl"))
                {
                    bool.TryParse(this._xunTongConfig["FNotRebuildTransferUrl"].ToString(), out _isNotRebuildTransferUrl);
                }    
            }
        }
    }
}
