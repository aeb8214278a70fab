/*
 * Sends messages and to-do items to the Yunzhijia/XunTong platform and reports each call's outcome
 * in an XTSendResult. The constructor reads the BOS_XunTongConfig system parameter and the
 * KDConfiguration settings once. The public-account methods then build a PubAcctConfig and
 * PubAcctController from that shared state, rewrite the target URL through XunTongMsgHelper, and
 * give the controller a request plus a callback. Each callback copies the push result into the
 * same XTSendResult the method returns and passes it to XuntongLogHelper. The two unified-process
 * methods instead call YZJUnifiedProcessService and fill the result from the report it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using Kingdee.Xuntong.Api;
using Kingdee.Xuntong;
using Kingdee.Xuntong.Api.Request;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.FileServer.Core;
using System.ServiceModel;
using Kingdee.BOS.App.Core.YunZhiJia;
using Kingdee.BOS.Cache;
using Kingdee.BOS.MessageCenter.Contracts;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    /// <summary>
    /// Settings are read once in the constructor, so an instance keeps the parameter values it saw
    /// when it was created. Only switches such as IsShowAllXTMessage are read again on each call.
    /// </summary>
    internal class AnsyMessageService : AppServerObject
    {
        private DynamicObject _xunTongSettingObject;
        /// <summary>
        /// Every PubAcctConfig is built from this object. InitXunTongConfig may set its FEnabled to
        /// false in memory when the configured data center does not match the current context.
        /// </summary>
        private DynamicObject _xunTongConfig;

        /// <summary>
        /// 是否特色版消息
        /// </summary>
        private bool _isPrivate;
        /// <summary>
        /// 跳转的链接是否重构
        /// </summary>
        private bool _isNotRebuildTransferUrl = false;

        /// <summary>
        /// Stays false unless the loaded config declares SendMsgToNotifyCenter. Together with
        /// yzjNotifyChanelAppIdArr it decides whether single and plain text messages go out as
        /// notify to-dos instead of public-account messages.
        /// </summary>
        private bool _sendMsgToNotifyCenter;

        /// <summary>
        /// 云之讯服务地址(通过系统参数配置)
        /// </summary>
        private string _cloudServiceHost;

        /// <summary>
        /// Taken from KDConfiguration.YunZhiJiaPathUrl and passed to the controller on every to-do
        /// push and status change.
        /// </summary>
        private string _yunZhiJiaUrl;

        /// <summary>
        /// App IDs from the comma-separated YzjNotifyChanelAppIds setting. Empty entries are
        /// dropped, so "a,,b" gives two IDs. The later Contains checks use exact, case-sensitive
        /// string equality.
        /// </summary>
        private string[] yzjNotifyChanelAppIdArr;

        internal AnsyMessageService(Context ctx)
            : base(ctx)
        {
            // Runs once per instance; every send method reads the fields it sets.
            InitXunTongConfig();
            string appIds = KDConfiguration.Current.YzjNotifyChanelAppIds;
            this.yzjNotifyChanelAppIdArr= appIds.Split(new string[] { ","},StringSplitOptions.RemoveEmptyEntries);
        }


        /// <summary>
        /// Sends a public-account news message built by MessageBuilder. Exceptions are caught,
        /// logged, and reported through Msg instead of being rethrown to the caller.
        /// </summary>
        public XTSendResult AnsySendMessage(Context ctx, XunTongMessage message)
        {
            XTSendResult sendResult = new XTSendResult();
            sendResult.IsSuccess = true;
            //开关开启才输入
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(message, "AnsySendMessage");
            }

            string pubAcctCode = message.PubAcctCode;
            string pubAcctKey = message.PubAcctKey;
            try
            {

                IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };

                string tmpMessageText = message.Text;
                // The helper may change the text through the ref argument. Url and Text are
                // written back onto the caller's message before MessageBuilder reads it, so the
                // caller sees both rewritten values after this call.
                message.Url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, message.Url, _cloudServiceHost, message.AppId, _isPrivate, _isNotRebuildTransferUrl,ref tmpMessageText);;
                message.Text = tmpMessageText;

                MessageBuilder messageBuilder = new MessageBuilder(message, config.GetLocalServerDir());
                var content = messageBuilder.GetMessage();

                // The timestamp is captured once and handed to the adapter as the message time.
                DateTime time = DateTime.Now;
                // Markdown is the default layout. Content with a "pic" entry from MessageBuilder
                // switches to the mixed layout.
                MessageModelEnum model = MessageModelEnum.Markdown;
                if (content.ContainsKey("pic"))
                {
                    model = MessageModelEnum.Mixed;
                }

                if (_xunTongConfig["FIsPrivate"] != null)
                {
                    bool result = false;
                    bool.TryParse(_xunTongConfig["FIsPrivate"].ToString(), out result);

                    if (result && message.Todo == 1)
                    {
                        content.Add("todoPriStatus", "undo");
                    }
                }

                SimpleNewsAdapter newsAdapter = new SimpleNewsAdapter(
                    messageBuilder.MessageTypeEnum,
                    model, content,
                    message.Users, time, true);
                PubAcctController controller = new PubAcctController(config);

                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog("begin Sendmessage", "SendMessage");
                }

                XTMsgType xtmsgType = XTMsgType.SendTextMessage;
                if(message.Todo==1)
                {
                    xtmsgType = XTMsgType.SendTodoMessage;  
                }

                // The callback writes into the sendResult captured here, which is also the
                // returned object. Its fields therefore reflect the push only once the controller
                // has invoked the callback.
                controller.AnsyPushMsg(newsAdapter, pubAcctCode, pubAcctKey, pushResult =>
                {
                    sendResult.IsSuccess = pushResult.IsSuccess;
                    if (pushResult.IsSuccess)
                    {
                        sendResult.Data = pushResult.Data;
                        sendResult.IsSuccess = pushResult.IsSuccess;
                        sendResult.Msg = pushResult.ErrorMsg;
                        sendResult.MsgId = pushResult.MsgId;
                        sendResult.BodyInfo = pushResult.BodyInfo;

                        // The pushed MsgId is stored on the caller's message only when no to-do ID
                        // was set; an existing ID is kept.
                        if (ObjectUtils.IsNullOrEmpty(message.TodoMsgIds))
                        {
                            message.TodoMsgIds = pushResult.MsgId;
                        }
                    }
                    else
                    {
                        sendResult.Msg = pushResult.ErrorMsg;
                        sendResult.BodyInfo = pushResult.BodyInfo;
                        XuntongLogHelper.SaveErrorLogInfo(ctx, message, sendResult, xtmsgType);
                    }
                    // Data is copied on both branches, after the failure branch has already saved
                    // its error entry.
                    sendResult.Data = pushResult.Data;

                    XuntongLogHelper.SaveXunTongLogInfo(ctx, message, sendResult, xtmsgType);
                });
            }
            catch (Exception ex)
            {
                sendResult.Msg = ex.Message;
                Logger.Error("xuntong SendMessage", ex.Message, ex);
            }
            finally
            {
                //开关开启才输入
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    // This runs on every path, so when the switch is on the returned result is
                    // logged even after an exception.
                    XuntongLogHelper.WriteXTLog(sendResult, "SendMessage");
                }
            }
            return sendResult;
        }

        /// <summary>
        /// Pushes a to-do item through the Yunzhijia to-do API. This method has no try/catch, so
        /// exceptions from the token lookup or the controller reach the caller.
        /// </summary>
        public XTSendResult AnsyPushToDoMessage(Context ctx, XunTongMessage message)
        {
            XTSendResult sendResult = new XTSendResult();
            sendResult.IsSuccess = true;
            //开关开启才输入
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(message, "AnsyPushToDoMessage");
            }

            //获取access token
            IYunZhiJiaAccessService service = Kingdee.BOS.Contracts.ServiceFactory.GetYunZhiJiaAccessService(ctx);
            // A person-scope token is requested for MsgAppID, while the request itself is
            // addressed to AppId.
            var tokenReport = service.GetAccessToken(ctx, message.MsgAppID, ScopeType.Person);
            if (!tokenReport.success)
            {
                sendResult.IsSuccess = false;
                sendResult.Msg = tokenReport.error;
                sendResult.Msg = tokenReport.error;
                sendResult.MsgId = message.TodoMsgIds;
                XuntongLogHelper.SaveErrorLogInfo(ctx, message, sendResult, XTMsgType.SendTodoMessage);
                XuntongLogHelper.SaveXunTongLogInfo(ctx, message, sendResult, XTMsgType.SendTodoMessage);
                return sendResult;

            }
            string accesstoken = tokenReport.data.accessToken;

            IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };

            PubAcctController controller = new PubAcctController(config);

            XunTongTodoMsg request = new XunTongTodoMsg();
            request.appId = message.AppId;
            // itemtitle is set from Title here and replaced by message.itemtitle further down, so
            // the later value wins.
            request.itemtitle = message.Title;

            Paramsinfo paramsinfo = null;
            List<Paramsinfo> paramsinfolist = new List<Paramsinfo>();
            // All recipients share one Statusinfo instance, so a change to it applies to every one
            // of them. One Paramsinfo is added per user, so three users give three entries.
            Statusinfo statusinfo = new Statusinfo();
            foreach (string user in message.Users)
            {
                paramsinfo = new Paramsinfo();
                paramsinfo.openId = user;
                paramsinfo.status = statusinfo;
                paramsinfolist.Add(paramsinfo);
            }
            request.Paramsinfo = paramsinfolist;
            // sourceId carries the caller's to-do ID; when that ID is empty, the callback fills it
            // from the pushed MsgId.
            request.sourceId = message.TodoMsgIds;

            request.title = message.Title;

            string tmpMessageText = message.Text;
            // The rewritten text goes into request.content, while the caller's message keeps its
            // original Url and Text.
            request.url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, message.Url, _cloudServiceHost, message.AppId, _isPrivate, _isNotRebuildTransferUrl,ref tmpMessageText);
            request.content = tmpMessageText;
            request.passUrl = message.PassUrl;
            request.itemtitle = message.itemtitle;
            request.headImg = message.headImg;
            request.sync = message.IsSync;
            request.tagId = message.TagId;//tag

            if (request.todoType == 1 && string.IsNullOrWhiteSpace(request.tagId))//如果是任务并且没有设置tag，则设置会话中的tagId参数
            {
                request.tagId = "task";
            }

            // The callback replaces the initial true with the push outcome and records MsgId, Data
            // and BodyInfo. _yunZhiJiaUrl is passed as the API address.
            controller.AnsyPushToDoMessage(request, accesstoken, pushResult =>
            {

                if (ObjectUtils.IsNullOrEmpty(message.TodoMsgIds))
                {
                    message.TodoMsgIds = pushResult.MsgId;
                }

                sendResult.IsSuccess = pushResult.IsSuccess;
                sendResult.Data = pushResult.Data;
                sendResult.BodyInfo = pushResult.BodyInfo;
                sendResult.Msg = pushResult.ErrorMsg;
                sendResult.MsgId = pushResult.MsgId;
                if (!pushResult.IsSuccess)
                {
                    XuntongLogHelper.SaveErrorLogInfo(ctx, message, sendResult, XTMsgType.SendTodoMessage);
                }

                XuntongLogHelper.SaveXunTongLogInfo(ctx, message, sendResult, XTMsgType.SendTodoMessage);

            }, _yunZhiJiaUrl);
            return sendResult;
        }

        /// <summary>
        /// 统一待办推送
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public XTSendResult UnifiedProcessPushToDoMessage(Context ctx, XunTongMessage message)
        {
            // The unified-process service returns its report directly, so the result is complete
            // on return. This method writes no XunTong log entry besides the optional trace.
            XTSendResult sendResult = new XTSendResult();
            sendResult.IsSuccess = true;
            //开关开启才输入
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(message, "UnifiedProcessPushToDoMessage");
            }

            string messageText = message.Text;
            string phoneUrl = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, message.Url, _cloudServiceHost, message.AppId, _isPrivate, _isNotRebuildTransferUrl, ref messageText);

            string pcUrl = XunTongMsgHelper.GetWebUrlAndRebuildUrl(ctx, message.toDoData.ActivityId, _cloudServiceHost, message.AppId, _isPrivate, _isNotRebuildTransferUrl);
            // Each pair of link fields gets one value: both web links receive the PC URL and both
            // mobile links receive the phone URL.
            message.toDoData.WebLink = message.toDoData.WebFlowLink = pcUrl;
            message.toDoData.MobileLink = message.toDoData.MobileFlowLink = phoneUrl;

            foreach (string user in message.Users)
            {
                message.toDoData.Todo.Add(new Msg.UnifiedProcessModel.TodoInfo()
                {
                    Approver = user,
                        BizId = message.toDoData.YzjMsgId + user,
                        MessageMode = "MODE_MESSAGE",
                        MessageContent = messageText
                });
            }

            // The process link and the title come from PassUrl and itemtitle, not from Url and
            // Title.
            message.toDoData.ProcessUrl = message.PassUrl;
            message.toDoData.Title = message.itemtitle;
            YZJUnifiedProcessService service = new YZJUnifiedProcessService();
            var resultReport = service.SendToDoMsg<object>(ctx, message.toDoData);
            sendResult.IsSuccess = resultReport.Success;
            // A null Data becomes an empty string. BodyInfo holds the serialized request, so the
            // sent payload can be inspected.
            sendResult.Data = resultReport.Data != null ? JsonUtil.Serialize(resultReport.Data) : "";
            sendResult.BodyInfo = JsonUtil.Serialize(message.toDoData);
            sendResult.Msg = resultReport.Error;
            sendResult.MsgId = message.TodoMsgIds;
            return sendResult;
        }

        /// <summary>
        /// 消息状态更改
        /// </summary>
        /// <returns></returns>
        public XTSendResult AnsyChangeMsgStatus(Context ctx, TodoStatusMessage message)
        {
            // Changes the status, read and delete flags of existing to-do items for the listed
            // users, using a person-scope token for MsgAppID. As in AnsyPushToDoMessage, a failed
            // token lookup returns before any request is built.
            XTSendResult sendResult = new XTSendResult();
            sendResult.IsSuccess = true;
            //开关开启才输入
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(message, "AnsyChangeMsgStatus");
            }

            //获取access token
            IYunZhiJiaAccessService service = Kingdee.BOS.Contracts.ServiceFactory.GetYunZhiJiaAccessService(ctx);
            var tokenReport = service.GetAccessToken(ctx, message.MsgAppID, ScopeType.Person);
            if (!tokenReport.success)
            {
                sendResult.IsSuccess = false;
                sendResult.Msg = tokenReport.error;
                sendResult.MsgId = message.TodoMsgIds;
                XuntongLogHelper.SaveErrorLogInfo(ctx, message, sendResult, XTMsgType.SendTodoMessage);
                XuntongLogHelper.SaveXunTongLogInfo(ctx, message, sendResult, XTMsgType.SendTodoMessage);
                return sendResult;

            }
            string accesstoken = tokenReport.data.accessToken;

            IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };

            PubAcctController controller = new PubAcctController(config);
            ChangeTodoMsgStatusMsg request = new ChangeTodoMsgStatusMsg();
            request.appId = message.MsgAppID;
            request.todoMsgIds = message.MsgIds;
            // Users are joined by ListUtils.JoinEx with ";" as separator, so all recipients travel
            // in one openId string.
            request.openId = ListUtils.JoinEx(message.Users, ";");
            request.todoStatus = message.Status;
            request.todoIsDelete = message.IsDelete;
            request.todoIsRead = message.IsRead;

            request.sync = message.IsSync;
            controller.AnsyChangeTodoMsgStatus(request,
                accesstoken,
                pushResult =>
                {

                    // Both outcomes are logged as ChangeMsgStatus, and failures also get an error
                    // entry.
                    sendResult.IsSuccess = pushResult.IsSuccess;
                    sendResult.BodyInfo = pushResult.BodyInfo;
                    sendResult.Msg = pushResult.ErrorMsg;
                    sendResult.MsgId = pushResult.MsgId;
                    if (!pushResult.IsSuccess)
                    {
                        XuntongLogHelper.SaveErrorLogInfo(ctx, message, sendResult, XTMsgType.ChangeMsgStatus);
                    }
                    sendResult.Data = pushResult.Data;;
                    XuntongLogHelper.SaveXunTongLogInfo(ctx, message, sendResult, XTMsgType.ChangeMsgStatus);

                }, _yunZhiJiaUrl);
            return sendResult;
        }

        /// <summary>
        /// 统一待办完成
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public XTSendResult UnifiedProcessChangeTodoStatus(Context ctx, TodoStatusMessage msg)
        {
            // The result starts as failed and takes Success from the report.
            XTSendResult sendResult = new XTSendResult();
            sendResult.IsSuccess = false;
            //开关开启才输入
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "UnifiedProcessChangeTodoStatus");
            }

            YZJUnifiedProcessService service = new YZJUnifiedProcessService();
            // AppId, not MsgAppID, selects the app. MsgIds is sent as a single business ID without
            // being split.
            Msg.UnifiedProcessModel.ChangeToDoDataStatusData data = new Msg.UnifiedProcessModel.ChangeToDoDataStatusData
            {
                AppId = msg.AppId,
                BizIds = new List<string>() { msg.MsgIds }
            };
            var resultReport = service.ChangeTodoStatusToHandled<object>(ctx, data);
            sendResult.IsSuccess = resultReport.Success;
            // A null Data becomes an empty string, and BodyInfo holds the serialized request.
            sendResult.Data = resultReport.Data != null ? JsonUtil.Serialize(resultReport.Data) : "";
            sendResult.BodyInfo = JsonUtil.Serialize(data);
            sendResult.Msg = resultReport.Error;
            sendResult.MsgId = msg.MsgIds;
            return sendResult;
        }


        /// <summary>
        /// Sends a single text message either as a notify to-do or as a public-account single text.
        /// The result starts as failed and only a callback can set success. Exceptions are caught,
        /// logged, and reported through Msg.
        /// </summary>
        public XTSendResult AnsySendSingleMessage(Context ctx, XTSingleTextMessage msg)
        {
            XTSendResult sendResult = new XTSendResult();
            sendResult.IsSuccess = false;
            //开关开启才输入
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "SendSingleMessage");
            }

            // An empty Date is replaced by the current local time in the current culture's default
            // format, and that value is written back onto the caller's message.
            if (string.IsNullOrEmpty(msg.Date))
            {
                msg.Date = DateTime.Now.ToString();
            }

            try
            {
                IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };
                PubAcctController controller = new PubAcctController(config);

                // MsgAppID wins when it has non-whitespace content; otherwise AppId is used. For
                // example, MsgAppID " " with AppId "x" gives "x".
                string appId = string.IsNullOrWhiteSpace(msg.MsgAppID)?  msg.AppId:msg.MsgAppID;
                            // The notify route needs all three: a non-null ID, that ID in the
                            // configured list, and the notify-center switch on. Otherwise the
                            // public-account route below is used.
                            if (appId != null && yzjNotifyChanelAppIdArr.Contains(appId) && _sendMsgToNotifyCenter)
                {
                    //获取access token
                    IYunZhiJiaAccessService service = Kingdee.BOS.Contracts.ServiceFactory.GetYunZhiJiaAccessService(ctx);
                    // The token is requested for the chosen appId, while the request below is
                    // addressed to msg.AppId. The two differ whenever MsgAppID is set.
                    var tokenReport = service.GetAccessToken(ctx, appId, ScopeType.Person);
                    if (!tokenReport.success)
                    {
                        sendResult.IsSuccess = false;
                        sendResult.Msg = tokenReport.error;
                        sendResult.Msg = tokenReport.error;
                        sendResult.MsgId = msg.TodoMsgIds;
                        XuntongLogHelper.SaveErrorLogInfo(ctx, msg, sendResult, XTMsgType.SendTextMessage);
                        XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, sendResult, XTMsgType.SendTextMessage);
                        return sendResult;

                    }
                    string accesstoken = tokenReport.data.accessToken;

                    XunTongTodoMsg request = new XunTongTodoMsg();
                    request.appId = msg.AppId;
                    request.itemtitle = msg.Title;


                    Paramsinfo paramsinfo = null;
                    List<Paramsinfo> paramsinfolist = new List<Paramsinfo>();
                    Statusinfo statusinfo = new Statusinfo();

                    foreach (string user in msg.Users)
                    {
                        paramsinfo = new Paramsinfo();
                        paramsinfo.openId = user;
                        paramsinfo.status = statusinfo;
                        paramsinfolist.Add(paramsinfo);
                    }
                    request.Paramsinfo = paramsinfolist;
                    request.sourceId = msg.TodoMsgIds;

                    request.title = msg.Title;


                    string tmpMessageText = msg.Text;
                    request.url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, msg.Url, _cloudServiceHost, msg.AppId, _isPrivate, _isNotRebuildTransferUrl, ref tmpMessageText);;
                    request.content = tmpMessageText;
                    request.todoType = 0;

                    request.tagId = "notify";
                    

                    controller.AnsyPushToDoMessage(request, accesstoken, pushResult =>
                    {

                        // The pushed MsgId becomes the caller's to-do ID only if none was set.
                        if (ObjectUtils.IsNullOrEmpty(msg.TodoMsgIds))
                        {
                            msg.TodoMsgIds = pushResult.MsgId;
                        }

                        sendResult.IsSuccess = pushResult.IsSuccess;
                        sendResult.Data = pushResult.Data;
                        sendResult.BodyInfo = pushResult.BodyInfo;
                        sendResult.Msg = pushResult.ErrorMsg;
                        sendResult.MsgId = pushResult.MsgId;
                        if (!pushResult.IsSuccess)
                        {
                            XuntongLogHelper.SaveErrorLogInfo(ctx, msg, sendResult, XTMsgType.SendTextMessage);
                        }

                        XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, sendResult, XTMsgType.SendTextMessage);

                    }, _yunZhiJiaUrl);
                }
                else
                {
                    SingleTextMsg content = new SingleTextMsg();
                    content.AppId = msg.AppId;
                    content.Date = msg.Date;
                    content.pub = msg.PubAcctCode;
                    content.pubkey = msg.PubAcctKey;
                    content.Text = msg.Text;
                    // Here the title, not the text, goes through the helper's ref argument. Any
                    // rewrite lands in content.Title, while content.Text is sent unchanged.
                    string tmpMessageText = msg.Title;
                    content.Url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, msg.Url, _cloudServiceHost, msg.AppId, _isPrivate, _isNotRebuildTransferUrl, ref tmpMessageText);;
                    content.Title = tmpMessageText;
                    content.Users = msg.Users;
                    content.Zip = msg.Zip;
                    // The private flag comes from the FIsPrivate value parsed when the instance
                    // was created.
                    content.isPrivate = _isPrivate;
                    content.todo = msg.Todo;
                    content.ToEid = msg.ToEid;
                    content.ToEids = msg.ToEids;
                    content.todoMsgIds = msg.TodoMsgIds;

                    if (KDConfiguration.Current.IsShowAllXTMessage)
                    {
                        XuntongLogHelper.WriteXTLog("begin Sendmessage", "SendSingleMessage");
                    }

                    // Both routes log this method's sends as SendTextMessage, with an error entry
                    // added on failure.
                    controller.AnsyPushSingleText(content, pushResult =>
                    {
                        sendResult.IsSuccess = pushResult.IsSuccess;
                        sendResult.BodyInfo = pushResult.BodyInfo;
                        sendResult.Msg = pushResult.ErrorMsg;
                        sendResult.MsgId = pushResult.MsgId;
                        if (!pushResult.IsSuccess)
                        {
                            XuntongLogHelper.SaveErrorLogInfo(ctx, msg, sendResult, XTMsgType.SendTextMessage);
                        }
                        sendResult.Data = pushResult.Data;
                        XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, sendResult, XTMsgType.SendTextMessage);

                    });
                }
            }
            catch (Exception ex)
            {
                sendResult.Msg = ex.Message;
                Logger.Error("xuntong", ex.Message, ex);
            }
            finally
            {
                //开关开启才输入
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog(sendResult, "SendSingleMessage");
                }
            }
            return sendResult;
        }

        /// <summary>
        /// 推送普通的文本消息5(不能回调)在不开启工作通知的情况下；如果开启了工作通知，则转成待办
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public XTSendResult AnsySendPlainTextMessage(Context ctx,XTPlainTextMessage msg)
        {
            // The result starts as failed and only a callback can set success. Every log entry
            // from this method uses the SendPlainTextMessage type.
            XTSendResult sendResult = new XTSendResult();
            sendResult.IsSuccess = false;
            //开关开启才输入
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "SendPlainTextMessage");
            }

            try
            {
                IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };
                PubAcctController controller = new PubAcctController(config);


                // The routing rule is the same as in AnsySendSingleMessage: MsgAppID or AppId must
                // be in the configured list and the notify-center switch must be on.
                string appId = string.IsNullOrWhiteSpace(msg.MsgAppID)?  msg.AppId:msg.MsgAppID;
                if (appId != null && yzjNotifyChanelAppIdArr.Contains(appId) && _sendMsgToNotifyCenter)
                {
                    //获取access token
                    IYunZhiJiaAccessService service = Kingdee.BOS.Contracts.ServiceFactory.GetYunZhiJiaAccessService(ctx);
                    var tokenReport = service.GetAccessToken(ctx, appId, ScopeType.Person);
                    if (!tokenReport.success)
                    {
                        sendResult.IsSuccess = false;
                        sendResult.Msg = tokenReport.error;
                        sendResult.Msg = tokenReport.error;
                        sendResult.MsgId = msg.TodoMsgIds;
                        XuntongLogHelper.SaveErrorLogInfo(ctx, msg, sendResult, XTMsgType.SendPlainTextMessage);
                        XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, sendResult, XTMsgType.SendPlainTextMessage);
                        return sendResult;

                    }
                    string accesstoken = tokenReport.data.accessToken;

                    XunTongTodoMsg request = new XunTongTodoMsg();
                    request.appId = msg.AppId;
                    // On the notify route, msgSummary supplies both itemtitle and title.
                    request.itemtitle =msg.msgSummary;


                    Paramsinfo paramsinfo = null;
                    List<Paramsinfo> paramsinfolist = new List<Paramsinfo>();
                    Statusinfo statusinfo = new Statusinfo();


                    foreach (string user in msg.Users)
                    {
                        paramsinfo = new Paramsinfo();
                        paramsinfo.openId = user;
                        paramsinfo.status = statusinfo;
                        paramsinfolist.Add(paramsinfo);
                    }
                    request.Paramsinfo = paramsinfolist;
                    request.sourceId = msg.TodoMsgIds;

                    request.title = msg.msgSummary;

                    string tmpMessageText = msg.Text;
                    request.url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, msg.Url, _cloudServiceHost, msg.AppId, _isPrivate, _isNotRebuildTransferUrl, ref tmpMessageText);;
                    request.content = tmpMessageText;
                    // Type 0 and the tag "notify" are fixed for every item on this route.
                    request.todoType = 0;

                    request.tagId = "notify";
                    

                    controller.AnsyPushToDoMessage(request, accesstoken, pushResult =>
                    {

                        if (ObjectUtils.IsNullOrEmpty(msg.TodoMsgIds))
                        {
                            msg.TodoMsgIds = pushResult.MsgId;
                        }

                        sendResult.IsSuccess = pushResult.IsSuccess;
                        sendResult.Data = pushResult.Data;
                        sendResult.BodyInfo = pushResult.BodyInfo;
                        sendResult.Msg = pushResult.ErrorMsg;
                        sendResult.MsgId = pushResult.MsgId;
                        if (!pushResult.IsSuccess)
                        {
                            XuntongLogHelper.SaveErrorLogInfo(ctx, msg, sendResult, XTMsgType.SendPlainTextMessage);
                        }
                        XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, sendResult, XTMsgType.SendPlainTextMessage);

                    }, _yunZhiJiaUrl);
                }
                else
                {
                    // On the public-account route the text passes through the helper's ref
                    // argument, so a rewrite changes content.text along with the URL.
                    TextLinkMsg content = new TextLinkMsg();
                    content.appId = msg.AppId;
                    content.openId = msg.Users;
                    content.pub = msg.PubAcctCode;
                    content.pubkey = msg.PubAcctKey;
                    string tmpMessageText = msg.Text;
                    content.url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, msg.Url, _cloudServiceHost, msg.AppId, _isPrivate, _isNotRebuildTransferUrl, ref tmpMessageText);
                    content.text = tmpMessageText;
                    content.isPrivate = _isPrivate;
                    content.todo = msg.Todo;
                    content.ToEid = msg.ToEid;
                    content.ToEids = msg.ToEids;
                    content.todoMsgIds = msg.TodoMsgIds;

                    if (KDConfiguration.Current.IsShowAllXTMessage)
                    {
                        XuntongLogHelper.WriteXTLog("begin Sendmessage", "SendPlainTextMessage");
                    }

                    // The callback fills the same returned sendResult and logs it, adding an error
                    // entry on failure.
                    controller.AnsyPushTextLink(content, resul =>
                    {
                        sendResult.IsSuccess = resul.IsSuccess;
                        sendResult.Msg = resul.ErrorMsg;
                        sendResult.MsgId = resul.MsgId;
                        sendResult.BodyInfo = resul.BodyInfo;
                        if (!resul.IsSuccess)
                        {
                            XuntongLogHelper.SaveErrorLogInfo(ctx, msg, sendResult, XTMsgType.SendPlainTextMessage);
                        }
                        sendResult.Data = resul.Data;;
                        XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, sendResult, XTMsgType.SendPlainTextMessage);

                    });
                }
            }
            catch (Exception ex)
            {
                sendResult.Msg = ex.Message;
                Logger.Error("xuntong", ex.Message, ex);
            }
            finally
            {
                //开关开启才输入
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog(sendResult, "SendPlainTextMessage");
                }
            }
            return sendResult;
        }

        /// <summary>
        /// 推送简单的单聊信息到消息中心(可以回调）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public XTSendResult AnsySendSimpleTextMessage(Context ctx, XTPlainTextMessage msg)
        {
            // Sends plain text through the public account with no URL rewrite and no notify
            // routing; neither MsgAppID nor AppId is used.
            XTSendResult sendResult = new XTSendResult();
            sendResult.IsSuccess = false;
            //开关开启才输入
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "AnsySendSimpleTextMessage");
            }

            try
            {
                IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };
                PubAcctController controller = new PubAcctController(config);

                PlainTextMsg content = new PlainTextMsg();
                content.openId = msg.Users;
                content.pub = msg.PubAcctCode;
                content.pubkey = msg.PubAcctKey;
                content.plainText = msg.Text;
                content.isPrivate = _isPrivate;
                content.todo = msg.Todo;
                content.ToEid = msg.ToEid;
                content.ToEids = msg.ToEids;
                content.todoMsgIds = msg.TodoMsgIds;

                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog("begin Sendmessage", "AnsySendSimpleTextMessage");
                }

                // The result starts as failed and is set by the callback, which logs as
                // SendSimpleTextMessage and adds an error entry on failure.
                controller.AnsyPushPlainText(content, resul =>
                {
                    sendResult.IsSuccess = resul.IsSuccess;
                    sendResult.Msg = resul.ErrorMsg;
                    sendResult.MsgId = resul.MsgId;
                    sendResult.BodyInfo = resul.BodyInfo;
                    if (!resul.IsSuccess)
                    {
                        XuntongLogHelper.SaveErrorLogInfo(ctx, msg, sendResult, XTMsgType.SendSimpleTextMessage);
                    }
                    sendResult.Data = resul.Data;
                    XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, sendResult, XTMsgType.SendSimpleTextMessage);

                });
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown; Msg carries their text and the logger gets the full
                // exception.
                sendResult.Msg = ex.Message;
                Logger.Error("xuntong", ex.Message, ex);
            }
            finally
            {
                //开关开启才输入
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog(sendResult, "AnsySendSimpleTextMessage");
                }
            }
            return sendResult;
        }

        /// <summary>
        /// 获取一些配置信息，包括服务地址前缀；公众号帐号密码
        /// </summary>
        private void InitXunTongConfig()
        {
            //获取公众号信息
            SystemParameterService paramService = new SystemParameterService();
            // The loaded object may be null or empty. The next lookups check for that before
            // indexing it.
            _xunTongConfig = paramService.Load(Context, 0, 0, "BOS_XunTongConfig");
            var tempVar = ObjectUtils.IsNullOrEmpty(_xunTongConfig)?null:_xunTongConfig["FIsPrivate"];
            if (tempVar != null)
            {
                // bool.TryParse sets the flag to false when it fails, so "True" gives true but "1"
                // or "yes" give false.
                bool.TryParse(tempVar.ToString(), out _isPrivate);
            }
            //设置了数据中心，但是与当前账套不匹配的，不可以使用
            var dbIdOfConfig = ObjectUtils.IsNullOrEmpty(_xunTongConfig)?null:_xunTongConfig["FDBID"];
            // A data-center ID that is set but differs from the context's DBId disables the
            // configuration in memory by setting FEnabled to false. An empty ID leaves FEnabled as
            // loaded.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dbIdOfConfig) && !Context.DBId.Equals(dbIdOfConfig))
            {
                _xunTongConfig["FEnabled"] = false;
            }
            _yunZhiJiaUrl = KDConfiguration.Current.YunZhiJiaPathUrl;

            // Optional settings are read only when the loaded object's type declares them.
            // Otherwise the fields keep their defaults: a null host and false for both flags.
            if (_xunTongConfig != null &&
                _xunTongConfig.DynamicObjectType != null &&
                _xunTongConfig.DynamicObjectType.Properties != null)
            {
                if (_xunTongConfig.DynamicObjectType.Properties.ContainsKey("FCloudServiceHost"))
                {
                    // A declared but null host becomes an empty string rather than null.
                    _cloudServiceHost = (_xunTongConfig["FCloudServiceHost"] ?? "").ToString();
                }
                if (_xunTongConfig.DynamicObjectType.Properties.ContainsKey("FNotRebuildTransferUrl"))
                {
                    // The parsing rule is the same as for FIsPrivate: anything other than a
                    // true/false string leaves _isNotRebuildTransferUrl false.
                    bool.TryParse(_xunTongConfig["FNotRebuildTransferUrl"].ToString(), out _isNotRebuildTransferUrl);
                }

                if (_xunTongConfig.DynamicObjectType.Properties.ContainsKey("SendMsgToNotifyCenter"))
                {
                    // This value is converted by ObjectUtils.Object2Bool, not bool.TryParse, so it
                    // follows that helper's rules.
                    this._sendMsgToNotifyCenter = ObjectUtils.Object2Bool(_xunTongConfig["SendMsgToNotifyCenter"]);
                }

            }
        }
    }
}
