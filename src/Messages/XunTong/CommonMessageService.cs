/*
 * Sends public-account messages, light-app messages and to-do status changes to XunTong
 * (YunZhiJia) for the current context. The constructor loads the XunTong system parameter once and
 * caches the private-cloud flag, the cloud service host and the URL-rebuild switch in fields that
 * the send methods read. Most senders validate the message, build a request model, rebuild the
 * link through XunTongMsgHelper, push through PubAcctController and copy the PushResult into an
 * XTSendResult, then save logs. The unified-process methods instead forward to
 * YZJUnifiedProcessService and return the serialized request as BodyInfo. Two older overloads take
 * raw arguments, throw on missing input and only log failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Log;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.Xuntong;
using Kingdee.Xuntong.Api;
using Kingdee.Xuntong.Api.Request;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    /// <summary>
    /// The only constructor shown is internal, so instances come from inside this assembly, and the
    /// configuration is already loaded before any method runs.
    /// </summary>
    public class CommonMessageService : AppServerObject
    {


        /// <summary>
        /// 云之家通用配置
        /// </summary>
        private DynamicObject _xunTongSettingObject;

        /// <summary>
        /// Loaded in InitXunTongConfig. It may be null or empty when the parameter is missing, and
        /// its FEnabled value is forced to false in memory when FDBID names another database.
        /// </summary>
        private DynamicObject _xunTongConfig;//配置
        private string _yunZhiJiaUrl;//云之家地址
        /// <summary>
        /// Parsed from FIsPrivate and copied into each request model as isPrivate. It stays false
        /// when the value is missing or cannot be parsed.
        /// </summary>
        private bool _isPrivate;//私有云
        /// <summary>
        /// Set only when the parameter type has an FNotRebuildTransferUrl property, and passed to
        /// GetUrlToAddDBIdAndRebuildUrl on every send that rebuilds a link.
        /// </summary>
        private bool _isNotRebuildTransferUrl;//不需要重建跳转Url
        /// <summary>
        /// Stays null when the parameter type lacks FCloudServiceHost, and becomes an empty string
        /// when the property holds null.
        /// </summary>
        private string _cloudServiceHost;

        /// <summary>
        /// Configuration is read once per instance, so parameter changes made after construction
        /// are not seen by this object.
        /// </summary>
        internal CommonMessageService(Context ctx)
            : base(ctx)
        {
            this.InitXunTongConfig();
        }
        #region 系统消息回调使用的接口方法，例如：创建个人审批全网异常等


        /// <summary>
        /// 发送消息接口-发送纯文本链接消息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="msg">消息体(内容、链接、用户列表、公共账号编码及key不能为空)</param>
        /// <returns>发送是否成功的信息</returns>
        public XTSendResult SendPlainTextMessage(Context ctx, XTPlainTextMessage msg)
        {
            // The result starts as a failure, so every early return below reports IsSuccess false
            // without setting it again.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;
            // The incoming message is traced only when the verbose XunTong logging switch is on.
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "SendPlainTextMessage");
            }
            // The guards run in a fixed order and the first missing field decides the logged
            // reason. The value returned by WriteXTLog becomes the method's result.
            if (string.IsNullOrEmpty(msg.Text))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendPlainTextMessage", "text is null");
            }
            // An empty recipient list is rejected the same way as a null one.
            if (msg.Users == null || msg.Users.Count == 0)
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendPlainTextMessage", "users is null");
            }
            if (string.IsNullOrEmpty(msg.PubAcctCode))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendPlainTextMessage", "pubAcctCode is null");
            }
            else
            {
                // The key is checked only after the account code is known to be present.
                if (string.IsNullOrEmpty(msg.PubAcctKey))
                {
                    return XuntongLogHelper.WriteXTLog(returnObject, "SendPlainTextMessage", "PubAcctKey is null");
                }
            }


            try
            {
                // When the binding check fails, no push is made, but the general log below is
                // still saved with IsSuccess false.
                if (XTUtils.IsBindXunTong(this.Context, _xunTongConfig))
                {
                    // A new config and controller are built on each call from the cached parameter
                    // object.
                    IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };
                    PubAcctController controller = new PubAcctController(config);
                    TextLinkMsg reqModel = new TextLinkMsg();
                    reqModel.appId = msg.AppId;
                    reqModel.openId = msg.Users;
                    reqModel.pub = msg.PubAcctCode;
                    reqModel.pubkey = msg.PubAcctKey;
                    // transferUrl starts as the message text and is passed by ref. The helper can
                    // rewrite it while it builds the URL, and whatever it leaves there becomes the
                    // request text.
                    string transferUrl = msg.Text;
                    reqModel.url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, msg.Url, _cloudServiceHost, msg.AppId, _isPrivate, _isNotRebuildTransferUrl, ref transferUrl);
                    reqModel.text = transferUrl;
                    reqModel.isPrivate = _isPrivate;
                    reqModel.todo = msg.Todo;
                    reqModel.ToEid = msg.ToEid;
                    reqModel.ToEids = msg.ToEids;
                    reqModel.todoMsgIds = msg.TodoMsgIds;

                    if (KDConfiguration.Current.IsShowAllXTMessage)
                    {
                        XuntongLogHelper.WriteXTLog("begin Sendmessage", "SendPlainTextMessage");
                    }
                    // PushResult carries success, error text, body, data and message id, which are
                    // copied into the result below.
                    PushResult pushResult = controller.PushTextLink(reqModel);
                    returnObject.BodyInfo = pushResult.BodyInfo;
                    returnObject.Msg = pushResult.ErrorMsg;
                    returnObject.IsSuccess = pushResult.IsSuccess;
                    // A failed push writes an extra error record in addition to the general log
                    // saved after the if/else.
                    if (!pushResult.IsSuccess)
                    {
                        XuntongLogHelper.SaveErrorLogInfo(ctx, msg, returnObject, XTMsgType.TextLink);
                    }

                    // Data and MsgId are filled only after the error record is saved, so that
                    // record sees the result without them.
                    returnObject.Data = pushResult.Data;
                    returnObject.MsgId = pushResult.MsgId;
                }
                else
                {
                    // The not-configured reason goes to the XunTong log. This method does not set
                    // Msg itself.
                    XuntongLogHelper.WriteXTLog(returnObject, "SendPlainTextMessage", "SendPlainTextMessage error,is not config xuntong");
                    if (KDConfiguration.Current.IsShowAllXTMessage)
                    {
                        Logger.Error("xuntong", returnObject.Msg, null);
                    }
                }
                // This runs for both the bound and the unbound path, but it is skipped when an
                // exception is thrown earlier in the try block.
                XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, returnObject, XTMsgType.TextLink);

            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. The caller gets whatever IsSuccess had reached and
                // the exception text in Msg. For example, if saving the log fails after a
                // successful push, IsSuccess stays true while Msg holds the exception message.
                returnObject.Msg = ex.Message;
                Logger.Error("xuntong", ex.Message, ex);
            }
            finally
            {
                // The final result is traced on every path that reaches the try block. The
                // validation returns above never get here.
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog(returnObject, "SendPlainTextMessage");
                }
            }
            return returnObject;
        }

        /// <summary>
        /// 发送消息接口-发送卡片消息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="msg">卡片消息体(标题、内容、用户列表、公共账号编码及key不能为空)</param>
        /// <returns>发送是否成功的信息</returns>
        public XTSendResult SendSingleMessage(Context ctx, XTSingleTextMessage msg)
        {
            // Card sending follows the same result, validation and logging pattern as
            // SendPlainTextMessage, but it also needs a title.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "SendSingleMessage");
            }
            if (string.IsNullOrEmpty(msg.Title))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendSingleMessage", " title is null");
            }

            if (string.IsNullOrEmpty(msg.Text))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendSingleMessage", " text is null");
            }
            if (msg.Users == null || msg.Users.Count == 0)
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendSingleMessage", " users is null");
            }
            if (string.IsNullOrEmpty(msg.PubAcctCode))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendSingleMessage", " pubAcctCode is null");
            }
            if (string.IsNullOrEmpty(msg.PubAcctKey))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendSingleMessage", " pubAcctKey is null");
            }

            // A missing date is filled with the server's local time in the current culture's
            // default format. It is written back into msg, so the caller's object changes and the
            // logs record the filled value.
            if (string.IsNullOrEmpty(msg.Date))
            {
                msg.Date = DateTime.Now.ToString();
            }
            try
            {
                if (XTUtils.IsBindXunTong(this.Context, _xunTongConfig))
                {
                    // Unlike the plain-text path, the body text is copied unchanged and the title
                    // is what the URL helper may rewrite.
                    IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };
                    PubAcctController controller = new PubAcctController(config);
                    SingleTextMsg reqModel = new SingleTextMsg();

                    reqModel.AppId = msg.AppId;

                    reqModel.Date = msg.Date;
                    reqModel.pub = msg.PubAcctCode;
                    reqModel.pubkey = msg.PubAcctKey;
                    reqModel.Text = msg.Text;
                    // transferTitle is passed by ref and its final value becomes the card title.
                    string transferTitle = msg.Title;
                    reqModel.Url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, msg.Url, _cloudServiceHost, msg.AppId, _isPrivate, _isNotRebuildTransferUrl, ref transferTitle);
                    reqModel.Title = transferTitle;
                    reqModel.Users = msg.Users;
                    reqModel.Zip = msg.Zip;
                    reqModel.isPrivate = _isPrivate;
                    reqModel.todo = msg.Todo;
                    reqModel.ToEid = msg.ToEid;
                    reqModel.ToEids = msg.ToEids;
                    reqModel.todoMsgIds = msg.TodoMsgIds;
                    if (KDConfiguration.Current.IsShowAllXTMessage)
                    {
                        XuntongLogHelper.WriteXTLog("begin Sendmessage", "SendSingleMessage");
                    }
                    PushResult pushResult = controller.PushSingleText(reqModel);
                    returnObject.BodyInfo = pushResult.BodyInfo;
                    returnObject.Msg = pushResult.ErrorMsg;
                    // MsgId is set before the error record is saved here, so a failed push records
                    // it, unlike the plain-text path.
                    returnObject.MsgId = pushResult.MsgId;
                    returnObject.IsSuccess = pushResult.IsSuccess;
                    if (!pushResult.IsSuccess)
                    {
                        XuntongLogHelper.SaveErrorLogInfo(ctx, msg, returnObject, XTMsgType.CardMsg);
                    }
                    returnObject.Data = pushResult.Data;

                }
                else
                {
                    // Msg is set explicitly here, so callers see the not-configured reason in the
                    // result.
                    returnObject.Msg = "SendSingleMessage error,is not config xuntong";
                    XuntongLogHelper.WriteXTLog(returnObject, "SendSingleMessage", " is not config xuntong");
                }
                // The general log is saved on both paths unless an exception has already been
                // thrown.
                XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, returnObject, XTMsgType.CardMsg);
            }
            catch (Exception ex)
            {
                // The exception text replaces any message from the push, and IsSuccess keeps its
                // last assigned value.
                returnObject.Msg = ex.Message;
                Logger.Error("xuntong", ex.Message, ex);
            }
            finally
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog(returnObject, "SendSingleMessage");
                }
            }
            return returnObject;

        }
        /// <summary>
        /// 待办状态变更接口
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="msg">待办状态消息(状态、消息ID、用户列表、公共账号编码及key不能为空)</param>
        /// <returns>变更是否成功的信息</returns>
        public XTSendResult ChangeMsgStatus(Context ctx, TodoStatusMessage msg)
        {
            // This path has no binding check. It requires a status server URL from the parameter
            // and an app secret from the light-app registry instead.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "ChangeMsgStatus");
            }
            if (string.IsNullOrEmpty(msg.Status))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "ChangeMsgStatus", "Status is null");
            }
            if (string.IsNullOrEmpty(msg.MsgIds))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "ChangeMsgStatus", "MsgIds is null");
            }
            if (msg.Users == null || msg.Users.Count == 0)
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "ChangeMsgStatus", "users is null");
            }
            if (string.IsNullOrEmpty(msg.PubAcctCode))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "ChangeMsgStatus", "pubAcctCode is null");
            }
            if (string.IsNullOrEmpty(msg.PubAcctKey))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "ChangeMsgStatus", "pubAcctKey is null");
            }
            string serverUrl = null;

            // The server URL must be non-blank in the parameter. Otherwise the method returns
            // before the try block, so neither log record is saved and the final trace does not
            // run.
            if (!ObjectUtils.IsNullOrEmpty(_xunTongConfig) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(_xunTongConfig["FMsgStatusServerUrl"]))
            {
                serverUrl = _xunTongConfig["FMsgStatusServerUrl"].ToString();
            }
            else
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "ChangeMsgStatus", "FMsgStatusServerUrl is null");

            }


            try
            {
                IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };
                PubAcctController controller = new PubAcctController(config);
                ChangeTodoMsgStatusMsg reqModel = new ChangeTodoMsgStatusMsg();
                // Recipients are joined into one comma-separated openId string. For example, users
                // ["u1","u2"] become "u1,u2".
                reqModel.openId = string.Join(",", msg.Users);
                reqModel.pub = msg.PubAcctCode;
                reqModel.pubkey = msg.PubAcctKey;
                reqModel.todoMsgIds = msg.MsgIds;
                reqModel.todoStatus = msg.Status;
                reqModel.todoIsRead = msg.IsRead;
                reqModel.todoIsDelete = msg.IsDelete;
                reqModel.isPrivate = _isPrivate;
                reqModel.appId = msg.AppId;
                // FYZJVersion is converted to an int, and 0 is used when it is empty or not
                // numeric.
                reqModel.PrivateYunZhiJiaVersion = ObjectUtils.Object2Int(_xunTongConfig["FYZJVersion"], 0);
                reqModel.sync = msg.IsSync;

                LightApp lightApp = null;
                IYunZhiJiaAccessService yzjAccessSer = ServiceFactory.GetYunZhiJiaAccessService(ctx);
                // The app secret is looked up by AppId through the YunZhiJia access service before
                // the push.
                NormalResult<LightApp> lightAppResult = yzjAccessSer.GetLightAppInfo(ctx, msg.AppId);
                // A failed lookup returns from inside the try block. Msg holds the localized
                // reason, no log record is saved, and the finally block still traces the result.
                if (lightAppResult.success)
                {
                    lightApp = lightAppResult.data;
                }
                else
                {
                    returnObject.Msg = String.Format(ResManager.LoadKDString("没有找到appid为:{0}的密钥", "002002030032439", SubSystemType.BOS), msg.AppId);
                    Logger.Error("xuntong", ResManager.LoadKDString("ChangeMsgStatus error 没有找到此appid的密钥,", "002002030032440", SubSystemType.BOS) + msg.AppId, null);
                    return returnObject;
                }

                reqModel.appSecret = lightApp.AppSecret;

                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog("begin Sendmessage", "ChangeMsgStatus");
                }
                // The call goes to the configured status server URL, not to the controller's
                // default address.
                PushResult pushResult = controller.ChangeTodoMsgStatus(serverUrl, reqModel);
                returnObject.BodyInfo = pushResult.BodyInfo;
                returnObject.Msg = pushResult.ErrorMsg;
                returnObject.MsgId = pushResult.MsgId;
                returnObject.IsSuccess = pushResult.IsSuccess;
                // On failure, the error record is saved and the push's error text is also written
                // to the XunTong log.
                if (!pushResult.IsSuccess)
                {
                    XuntongLogHelper.SaveErrorLogInfo(ctx, msg, returnObject, XTMsgType.ChangeMsgStatus);
                    XuntongLogHelper.WriteXTLog(returnObject, "ChangeMsgStatus", pushResult.ErrorMsg);
                }

                returnObject.Data = pushResult.Data;
                // The general log is saved whether or not the push succeeded.
                XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, returnObject, XTMsgType.ChangeMsgStatus);
            }
            catch (Exception ex)
            {
                returnObject.Msg = ex.Message;
                Logger.Error("xuntong ChangeMsgStatus", ex.Message, ex);
            }
            finally
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog(returnObject, "ChangeMsgStatus");
                }
            }
            return returnObject;
        }

        /// <summary>
        /// 变更待办状态-统一待办变化已处理(内部与ChangeMsgStatus一样，可参考调用)
        /// </summary>
        public XTSendResult UnifiedProcessChangeTodoStatus(Context ctx, TodoStatusMessage msg)
        {
            // This method does no input validation and uses YZJUnifiedProcessService instead of
            // the public-account controller. Exceptions from the service are not caught here.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "UnifiedProcessChangeTodoStatus");
            }
            Core.YunZhiJia.YZJUnifiedProcessService service = new Core.YunZhiJia.YZJUnifiedProcessService();
            // Each recipient gets a business id made of MsgIds followed by the user id. For
            // example, MsgIds "M1" with users ["a","b"] gives "M1a" and "M1b".
            List<string> newBizIds = new List<string>();
            foreach (var userId in msg.Users)
            {
                //参考待办消息的bizId生成规则
                newBizIds.Add(msg.MsgIds + userId);
            }

            // OriginalData carries the whole incoming message serialized to JSON next to the
            // fields the service uses.
            ChangeToDoDataStatusData data = new ChangeToDoDataStatusData
            {
                AppId = msg.AppId,
                BizIds = newBizIds,
                MsgSource = msg.msgSource,
                MsgSummary = msg.msgSummary,
                OriginalData = JsonUtil.Serialize(msg, true)
            };

            // The service marks the to-dos with these business ids as handled.
            var result = service.ChangeTodoStatusToHandled<object>(ctx, data);
            returnObject.IsSuccess = result.Success;
            // A null service payload is returned as an empty string, not null.
            returnObject.Data = result.Data != null ? JsonUtil.Serialize(result.Data, true) : "";
            // BodyInfo holds the serialized request sent to the service, not a response body.
            returnObject.BodyInfo = JsonUtil.Serialize(data, true);
            returnObject.Msg = result.Error;
            // MsgId echoes the caller's MsgIds, because the service result supplies no message id.
            returnObject.MsgId = msg.MsgIds;
            return returnObject;
        }

        /// <summary>
        /// 删除待办消息-统一待办删除待办消息(内部与ChangeMsgStatus一样，可参考调用),
        /// </summary>
        public XTSendResult UnifiedProcessDeleteTodoStatus(Context ctx, TodoStatusMessage msg)
        {
            // This uses the same request building as UnifiedProcessChangeTodoStatus but deletes
            // the to-dos instead of marking them handled. It does no validation and catches no
            // exceptions.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "UnifiedProcessDeleteTodoStatus");
            }
            Core.YunZhiJia.YZJUnifiedProcessService service = new Core.YunZhiJia.YZJUnifiedProcessService();
            // Business ids follow the same rule as in UnifiedProcessChangeTodoStatus, one id per
            // recipient, made of MsgIds plus the user id.
            List<string> newBizIds = new List<string>();
            foreach (var userId in msg.Users)
            {
                //参考待办消息的bizId生成规则
                newBizIds.Add(msg.MsgIds + userId);
            }

            ChangeToDoDataStatusData data = new ChangeToDoDataStatusData
            {
                AppId = msg.AppId,
                BizIds = newBizIds,
                MsgSource = msg.msgSource,
                MsgSummary = msg.msgSummary,
                OriginalData = JsonUtil.Serialize(msg, true)
            };

            // DelTodoMsg receives the same request type as the status change, so only the service
            // call differs between the two methods.
            var result = service.DelTodoMsg<object>(ctx, data);
            returnObject.IsSuccess = result.Success;
            returnObject.Data = result.Data != null ? JsonUtil.Serialize(result.Data, true) : "";
            returnObject.BodyInfo = JsonUtil.Serialize(data, true);
            returnObject.Msg = result.Error;
            returnObject.MsgId = msg.MsgIds;
            return returnObject;
        }

        /// <summary>
        /// 变更待办状态-根据任务和环节id处理待办-【内部方法】
        /// </summary>
        public XTSendResult UnifiedProcessDealToDoByActivityId(Context ctx, TodoStatusMessage msg)
        {

            // To-dos are selected by flow id and activity id, so msg.Users is not read here.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "UnifiedProcessDealToDoByActivityId");
            }
            Core.YunZhiJia.YZJUnifiedProcessService service = new Core.YunZhiJia.YZJUnifiedProcessService();

            DealToDoByActivityIdData data = new DealToDoByActivityIdData
            {
                AppId = msg.AppId,
                FlowId = msg.flowId,
                ActivityId = msg.activityId,
                MsgSource = msg.msgSource,
                MsgSummary = msg.msgSummary,
                OriginalData = JsonUtil.Serialize(msg, true)
            };

            // The result is mapped the same way as the other unified-process calls, and MsgId
            // again echoes MsgIds.
            var result = service.DealToDoByActivityId<object>(ctx, data);
            returnObject.IsSuccess = result.Success;
            returnObject.Data = result.Data != null ? JsonUtil.Serialize(result.Data, true) : "";
            returnObject.BodyInfo = JsonUtil.Serialize(data, true);
            returnObject.Msg = result.Error;
            returnObject.MsgId = msg.MsgIds;
            return returnObject;
        }

        /// <summary>
        /// 将所有和flowIds匹配的业务流程改为已完成【内部方法】
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="flowIds">根流程ID查询</param>
        public XTSendResult UnifiedProcessChangeProssToCompleted(Context ctx, List<string> flowIds, string appId)
        {
            // Flow-level changes take a list of flow ids and an app id directly, with no verbose
            // tracing and no exception handling.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;

            Core.YunZhiJia.YZJUnifiedProcessService service = new Core.YunZhiJia.YZJUnifiedProcessService();
            // Only this completion request sets MsgSource, to a fixed literal. The delete and
            // reset requests leave it unset.
            ChangeProcessDataStatusData data = new ChangeProcessDataStatusData
            {
                MsgSource = "业务审批",
                AppId = appId,
                FlowId = flowIds
            };

            // All flows matching the given ids are marked completed in one service call.
            var result = service.ChangeProssToCompleted<object>(ctx, data);
            returnObject.IsSuccess = result.Success;
            returnObject.Data = result.Data != null ? JsonUtil.Serialize(result.Data, true) : "";
            returnObject.BodyInfo = JsonUtil.Serialize(data, true);
            returnObject.Msg = result.Error;
            return returnObject;
        }

        /// <summary>
        /// 将所有和flowIds匹配的业务流程改为已删除(撤回操作)【内部方法】
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="flowIds">根流程ID查询</param>
        public XTSendResult UnifiedProcessChangeProssToDeleted(Context ctx, List<string> flowIds, string appId)
        {
            // Same request shape as the completion call but without MsgSource, and it is sent to
            // the delete operation.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;

            Core.YunZhiJia.YZJUnifiedProcessService service = new Core.YunZhiJia.YZJUnifiedProcessService();
            ChangeProcessDataStatusData data = new ChangeProcessDataStatusData
            {
                AppId = appId,
                FlowId = flowIds
            };

            var result = service.ChangeProssToDeleted<object>(ctx, data);
            returnObject.IsSuccess = result.Success;
            returnObject.Data = result.Data != null ? JsonUtil.Serialize(result.Data, true) : "";
            returnObject.BodyInfo = JsonUtil.Serialize(data, true);
            returnObject.Msg = result.Error;
            return returnObject;
        }

        /// <summary>
        /// 将所有和flowIds匹配的业务流程改为处理中(销审操作)【内部方法】
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="flowIds">根流程ID查询</param>
        public XTSendResult UnifiedProcessChangeProcessToReset(Context ctx, List<string> flowIds, string appId)
        {
            // Same request shape as the delete call, sent to the reset operation that returns
            // flows to in-progress.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;

            Core.YunZhiJia.YZJUnifiedProcessService service = new Core.YunZhiJia.YZJUnifiedProcessService();
            ChangeProcessDataStatusData data = new ChangeProcessDataStatusData
            {
                AppId = appId,
                FlowId = flowIds
            };

            var result = service.ChangeProcessToReset<object>(ctx, data);
            returnObject.IsSuccess = result.Success;
            returnObject.Data = result.Data != null ? JsonUtil.Serialize(result.Data, true) : "";
            returnObject.BodyInfo = JsonUtil.Serialize(data, true);
            returnObject.Msg = result.Error;
            return returnObject;
        }

        /// <summary>
        /// 发送消息接口-发送轻应用消息
        /// </summary>
        /// <param name="msg">消息体</param>
        /// <returns>发送是否成功的信息</returns>
        public XTSendResult SendLightAppMessag(Context ctx, LightAppMessage msg)
        {
            // Light-app sending has no binding check. It needs the app's secret and pushes to the
            // configured YunZhiJia path.
            XTSendResult returnObject = new XTSendResult();
            returnObject.IsSuccess = false;
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                XuntongLogHelper.WriteXTLog(msg, "SendLightAppMessag");
            }
            // Defaults are written into msg before the required fields are validated, so even a
            // rejected message leaves sourceId, isRead, isDo and headImg changed. The generated id
            // uses the "N" format: 32 hex digits with no hyphens.
            if (string.IsNullOrEmpty(msg.sourceId))
            {
                msg.sourceId = Guid.NewGuid().ToString("N"); ;//业务ID（NOT NULL）
            }
            if (string.IsNullOrEmpty(msg.isRead))
            {
                // Read and done flags default to the string "0".
                msg.isRead = "0";
            }
            if (string.IsNullOrEmpty(msg.isDo))
            {
                msg.isDo = "0";
            }
            if (string.IsNullOrEmpty(msg.headImg))
            {
                msg.headImg = string.Empty;
            }
            // The required-field checks run only after the defaults are applied, in the order url,
            // title, appId, users.
            if (string.IsNullOrEmpty(msg.url))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendLightAppMessag", "url is null");
            }
            if (string.IsNullOrEmpty(msg.title))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendLightAppMessag", "title is null");
            }
            if (string.IsNullOrEmpty(msg.appId))
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendLightAppMessag", "appId is null");
            }
            if (msg.Users == null || msg.Users.Count == 0)
            {
                return XuntongLogHelper.WriteXTLog(returnObject, "SendLightAppMessag", "users is null");
            }
            try
            {
                IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };
                PubAcctController controller = new PubAcctController(config);
                LightAppInfoMsg reqModel = new LightAppInfoMsg();
                reqModel.sourceId = msg.sourceId;
                reqModel.appId = msg.appId;
                reqModel.senderId = msg.senderid;
                reqModel.content = msg.content;
                // The title is passed by ref to the URL helper, and its final value becomes the
                // request title.
                string transferUrl = msg.title;
                reqModel.url = XunTongMsgHelper.GetUrlToAddDBIdAndRebuildUrl(ctx, msg.url, _cloudServiceHost, msg.appId, _isPrivate, _isNotRebuildTransferUrl, ref transferUrl);
                reqModel.title = transferUrl;
                reqModel.itemtitle = msg.itemtitle;
                reqModel.headImg = msg.headImg;
                //构造授权信息，这里只有待办接收人权限
                List<Paramsinfo> paramsinfos = new List<Paramsinfo>();

                // Each recipient gets one permission entry, and all entries share the message's
                // read and done flags. For example, two users with isRead "0" give two entries,
                // each with READ "0".
                foreach (var userid in msg.Users)
                {
                    Paramsinfo paramsinfo = new Paramsinfo();
                    paramsinfo.openId = userid;
                    Statusinfo statusinfo = new Statusinfo();
                    statusinfo.READ = msg.isRead;
                    statusinfo.DO = msg.isDo;
                    paramsinfo.status = statusinfo;
                    paramsinfos.Add(paramsinfo);
                }

                reqModel.Paramsinfo = paramsinfos;

                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog("begin Sendmessage", "SendLightAppMessag");
                }

                // The secret lookup happens after the request is built. On failure, the method
                // returns with a localized Msg and saves no log record.
                LightApp lightApp = null;
                IYunZhiJiaAccessService yzjAccessSer = ServiceFactory.GetYunZhiJiaAccessService(ctx);
                NormalResult<LightApp> lightAppResult = yzjAccessSer.GetLightAppInfo(ctx, msg.appId);
                if (lightAppResult.success)
                {
                    lightApp = lightAppResult.data;
                }
                else
                {
                    returnObject.Msg = String.Format(ResManager.LoadKDString("没有找到appid为:{0}的密钥", "002002030032439", SubSystemType.BOS), msg.appId);
                    Logger.Error("xuntong", ResManager.LoadKDString("SendLightAppMessag error 没有找到此appid的密钥,", "002002030032440", SubSystemType.BOS) + msg.appId, null);
                    return returnObject;
                }

                reqModel.appSecret = lightApp.AppSecret;

                // The push address is read from configuration at call time, not from a cached
                // field.
                string yunZhiJiaUrl = KDConfiguration.Current.YunZhiJiaPathUrl;
                PushResult pushResult = controller.PushLightAppMsg(reqModel, yunZhiJiaUrl);
                returnObject.BodyInfo = pushResult.BodyInfo;
                returnObject.Msg = pushResult.ErrorMsg;
                returnObject.MsgId = pushResult.MsgId;
                returnObject.IsSuccess = pushResult.IsSuccess;
                // A failed push saves an error record and also writes the push's error text to the
                // XunTong log.
                if (!pushResult.IsSuccess)
                {
                    XuntongLogHelper.SaveErrorLogInfo(ctx, msg, returnObject, XTMsgType.LightAppMsg);
                    XuntongLogHelper.WriteXTLog(returnObject, "SendLightAppMessag", pushResult.ErrorMsg);
                }

                returnObject.Data = pushResult.Data;
                // The general log is saved after Data is filled, whether or not the push
                // succeeded.
                XuntongLogHelper.SaveXunTongLogInfo(ctx, msg, returnObject, XTMsgType.LightAppMsg);
            }
            catch (Exception ex)
            {
                returnObject.Msg = ex.Message;
                Logger.Error("xuntong SendLightAppMessag", ex.Message, ex);
            }
            finally
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    XuntongLogHelper.WriteXTLog(returnObject, "SendLightAppMessag");
                }
            }
            return returnObject;
        }


        /// <summary>
        /// 打开待办之前，检查消息状态
        /// </summary>
        /// <param name="token">消息Toke</param>
        /// <param name="sourcetype">业务标志</param>
        /// <param name="sourceitemid">业务ID</param>
        /// <param name="openid">openid</param>
        public ReportResult<string> CheckMsgStatus(Context ctx, string token, string sourcetype, string sourceitemid, string openid)
        {
            // The status check has no validation, logging or exception handling. The config is
            // built without a setting object, and the status service address is a fixed literal.
            ReportResult<string> rs = new ReportResult<string>();
            IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = null };
            PubAcctController controller = new PubAcctController(config);
            var result = controller.CheckMsgStatus(token, sourcetype, sourceitemid, openid, "https://msgserver.example");
            rs.success = result.success;
            rs.error = result.error;
            // The payload is converted to a string, and a null payload stays null.
            rs.data = result.data != null ? result.data.ToString() : null;
            return rs;
        }

        #endregion

        #region 写私有方法为消息发送服务做准备

        /// <summary>
        /// Runs once from the constructor and fills every cached field that the send methods read.
        /// </summary>
        private void InitXunTongConfig()
        {
            SystemParameterService spService = new SystemParameterService();
            // Loads the XunTong parameter object for this context. Later checks allow for it being
            // null or empty.
            this._xunTongConfig = spService.Load(this.Context, 0, 0, "BOS_XunTongConfig", 0, true);
            object isprivateobj = ObjectUtils.IsNullOrEmpty(_xunTongConfig) ? null : _xunTongConfig["FIsPrivate"];
            if (isprivateobj != null)
            {
                // bool.TryParse accepts only true/false text, so a value such as "1" leaves
                // _isPrivate false.
                bool.TryParse(isprivateobj.ToString(), out this._isPrivate);
            }
            // A non-blank FDBID that differs from the context's DBId switches FEnabled off on the
            // loaded object. This method does not save that change.
            object fdbid = ObjectUtils.IsNullOrEmpty(_xunTongConfig) ? null : _xunTongConfig["FDBID"];
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fdbid))
            {
                // string.Equals(object) is true only when fdbid is a string with the same value. A
                // non-string id with the same digits still counts as different.
                if (!this.Context.DBId.Equals(fdbid))
                {
                    this._xunTongConfig["FEnabled"] = false;
                }
            }
            this._yunZhiJiaUrl = KDConfiguration.Current.YunZhiJiaPathUrl;

            // Each property is guarded because the loaded type may not contain FCloudServiceHost
            // or FNotRebuildTransferUrl.
            if (_xunTongConfig != null && _xunTongConfig.DynamicObjectType != null && _xunTongConfig.DynamicObjectType.Properties != null)
            {
                if (_xunTongConfig.DynamicObjectType.Properties.ContainsKey("FCloudServiceHost"))
                {
                    _cloudServiceHost = (_xunTongConfig["FCloudServiceHost"] ?? "").ToString();
                }
                if (_xunTongConfig.DynamicObjectType.Properties.ContainsKey("FNotRebuildTransferUrl"))
                {
                    // As with FIsPrivate, unparsable text leaves the flag false.
                    bool.TryParse((_xunTongConfig["FNotRebuildTransferUrl"]).ToString(),out _isNotRebuildTransferUrl);
                }
            }
        }


        /// <summary>
        /// This older overload returns nothing. Missing input throws ArgumentNullException before
        /// any push, while push failures and exceptions are only logged.
        /// </summary>
        public void SendPlainTextMessage(string message, string url, List<string> users, string pubAcctCode, string sPubAcctKey)
        {

            #region 基本参数检查
            //没有消息被发送，因此不需发送消息接口
            if (message == null)
            {
                // Only null is rejected here, so an empty message still goes on to the push.
                throw new ArgumentNullException("message is null");
            }

            if (users == null || users.Count == 0)
            {
                throw new ArgumentNullException("users is null");
            }
            // The key sPubAcctKey is not checked here, unlike in the message-object overload.
            if (string.IsNullOrEmpty(pubAcctCode))
            {
                throw new ArgumentNullException("pubAcctCode is null");
            }
            #endregion
            try
            {
                // The same binding check as the message-object overloads, but without any URL
                // rebuilding.
                if (XTUtils.IsBindXunTong(this.Context, _xunTongConfig))
                {
                    IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };
                    PubAcctController controller = new PubAcctController(config);
                    // The controller returns only a flag, so the failure detail comes from
                    // GetRefrenceInfo for the log.
                    bool isSet = controller.PushTextLink(message, url, users, pubAcctCode, sPubAcctKey, "");
                    if (!isSet)
                    {
                        Logger.Error("xuntong", "SendPlainTextMessage error," + controller.GetRefrenceInfo(), null);
                    }
                }
                else
                {
                    Logger.Error("xuntong", "SendPlainTextMessage error,is not set xuntong", null);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so callers cannot tell a failed send
                // from a successful one.
                Logger.Error("xuntong", ex.Message, ex);
            }
        }

        /// <summary>
        /// Card-sending counterpart of the raw-argument overload. It throws on a missing title,
        /// text, recipients or account code and only logs push failures.
        /// </summary>
        public void SendSingleMessage(string title, string message, string datetime, string url, string zipHtml, List<string> users, string pubAcctCode, string sPubAcctKey)
        {

            #region 基本参数检查
            //没有消息被发送，因此不需发送消息接口
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException("title is null");
            }
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message is null");
            }
            if (users == null || users.Count == 0)
            {
                throw new ArgumentNullException("users is null");
            }
            if (string.IsNullOrEmpty(pubAcctCode))
            {
                throw new ArgumentNullException("pubAcctCode is null");
            }
            // The default date changes only the local argument, in the server's local time and
            // current-culture format.
            if (string.IsNullOrEmpty(datetime))
            {
                datetime = DateTime.Now.ToString();
            }
            #endregion
            try
            {
                if (XTUtils.IsBindXunTong(this.Context, _xunTongConfig))
                {
                    IPubAcctConfig config = new PubAcctConfig(_xunTongConfig) { XunTongSettingObject = _xunTongSettingObject };
                    PubAcctController controller = new PubAcctController(config);
                    // The URL and zip HTML are passed through unchanged, with no rebuild helper
                    // applied.
                    SingleTextInfo textMessage = new SingleTextInfo { Date = datetime, Text = message, Title = title, Url = url, Users = users, Zip = zipHtml };
                    // The result is a flag only, and details for a failure come from
                    // GetRefrenceInfo.
                    bool isTransfer = controller.PushSingleText(textMessage, pubAcctCode, sPubAcctKey);
                    if (!isTransfer)
                    {
                        Logger.Error("xuntong", "SendSingleMessage error," + controller.GetRefrenceInfo(), null);
                    }
                }
                else
                {
                    Logger.Error("xuntong", "SendPlainTextMessage error,is not set xuntong", null);
                }
            }
            catch (Exception ex)
            {
                // As in the plain-text overload, exceptions end here and nothing is returned to
                // the caller.
                Logger.Error("xuntong", ex.Message, ex);
            }
        }
        #endregion
    }
}
