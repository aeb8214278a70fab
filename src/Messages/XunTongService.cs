/*
 * Carries out the messaging interface by checking each request, resolving its receivers to open
 * ids and passing it to a sender. The sender is AnsyMessageService for queued sends, and
 * CommonMessageService or MessageService for direct sends. The queued methods first initialise the
 * receiver info, then let GetReceiveUsers rewrite the message's users.
 * XunTongMsgHelper.SendMsgByNewWay then writes into the same result and returns whether the
 * unified process applies. The direct methods map ids with GetXTUserFromUsers. They fill the
 * public account code and key from a light app through SetAccountCodeandKey, expand the
 * PUSH_PUB_USERS sentinel, and only then send. Error-log queries, resends and status checks are
 * delegated. The only shared state is a cached configuration object and the flag that picks the
 * path for SendMessage with an appId.
 */
using Kingdee.BOS.App.Core.Messages.XunTong;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Kingdee.BOS.BusinessEntity.YunZhiJia;

namespace Kingdee.BOS.App.Core.Messages
{
    /// <summary>
    /// The two instance fields are read only by SendMessage(ctx, message, appId). Every other
    /// member keeps nothing between calls and builds its service objects anew on each call.
    /// </summary>
    public class XunTongService : IXunTongService
    {
        /// <summary>
        /// Holds the BOS_XunTongConfig system parameter object. InitXunTongConfig loads it on first
        /// need and this instance then reuses it, so later edits to that parameter are not seen by
        /// the same instance.
        /// </summary>
        private DynamicObject _xunTongConfig;
        /// <summary>
        /// Picks the path in SendMessage(ctx, message, appId): true means queued single-text
        /// sending, false means the direct MessageService path. It starts false and is written only
        /// when the loaded configuration type has a SendMsgToNotifyCenter property.
        /// </summary>
        private bool _sendMsgToNotifyCenter;

        public XTSendResult AnsySendMessage(Context ctx, XunTongMessage message)
        {
            // The empty appId is passed on unchanged to SendMsgByNewWay.
            return AnsySendMessage(ctx, message, string.Empty);
        }

        /// <summary>
        /// 异步发送消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public XTSendResult AnsySendMessage(Context ctx, XunTongMessage message, string appId)
        {
            // Each early return below hands back a failed result that WriteXTLog has already
            // logged. A missing context, message or user list therefore gives the caller a result,
            // not an exception.
            XTSendResult result = new XTSendResult();
            if (ctx == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendMessage", "ctx is null");
            }
            if (message == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendMessage", "message is null");
            }
            if (message.Users == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendMessage", "users is null");
            }
            AnsyMessageService ansySvr = new AnsyMessageService(ctx);
            // Receiver info is set up before GetReceiveUsers. That method then replaces
            // message.Users with open ids and sets IsOpenUser to true.
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, message);
            // The lookup outcome replaces result. If the lookup fails, the message is neither
            // passed to SendMsgByNewWay nor queued, and the caller gets the lookup's Msg.
            result = GetReceiveUsers(ctx, message);
            if (result.IsSuccess)
            {
                // SendMsgByNewWay can set result.IsSuccess to false, so the flag is checked again.
                // Its bool return is ignored here, so the message goes to AnsySendMessage either
                // way.
                XunTongMsgHelper.SendMsgByNewWay(ctx, message, result, appId);
                if (result.IsSuccess)
                {
                    // The queue call replaces result, so the caller sees the queue outcome and not
                    // the lookup outcome.
                    result = ansySvr.AnsySendMessage(ctx, message);
                }
            }
            return result;
        }

        /// <summary>
        /// 异步发送普通文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult AnsySendSimpleTextMessage(Context ctx, XTPlainTextMessage msg)
        {
            XTSendResult result = new XTSendResult();
            if (ctx == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendPlainTextMessage", "ctx is null");
            }
            if (msg == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendPlainTextMessage", "message is null");
            }
            if (msg.Users == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendPlainTextMessage", "users is null");
            }
            AnsyMessageService ansySvr = new AnsyMessageService(ctx);
            // Same order as the other queued methods: initialise receiver info, resolve receivers
            // in place, then let SendMsgByNewWay pass or fail the result.
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, msg);

            result = GetReceiveUsers(ctx, msg);
            if (result.IsSuccess)
            {
                // An empty appId is passed here, so this path never gives a caller-chosen app to
                // SendMsgByNewWay.
                XunTongMsgHelper.SendMsgByNewWay(ctx, msg, result, string.Empty);
                if (result.IsSuccess)
                {
                    // Runs only if both the lookup and SendMsgByNewWay left the result successful.
                    result = ansySvr.AnsySendSimpleTextMessage(ctx, msg);
                }
            }
            return result;
        }

        /// <summary>
        /// 异步发送普通文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult AnsySendPlainTextMessage(Context ctx, XTPlainTextMessage msg)
        {
            // Delegates with an empty appId.
            return AnsySendPlainTextMessage(ctx, msg, string.Empty);
        }

        /// <summary>
        /// 异步发送普通文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult AnsySendPlainTextMessage(Context ctx, XTPlainTextMessage msg, string appId)
        {
            XTSendResult result = new XTSendResult();
            if (ctx == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendPlainTextMessage", "ctx is null");
            }
            if (msg == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendPlainTextMessage", "message is null");
            }
            if (msg.Users == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendPlainTextMessage", "users is null");
            }
            AnsyMessageService ansySvr = new AnsyMessageService(ctx);
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, msg);
            // After this call msg.Users holds open ids and msg.IsOpenUser is true. A later
            // GetReceiveUsers on the same message would change nothing.
            result = GetReceiveUsers(ctx, msg);
            if (result.IsSuccess)
            {
                // The appId given by the caller reaches SendMsgByNewWay only on this overload of
                // the plain-text methods.
                XunTongMsgHelper.SendMsgByNewWay(ctx, msg, result, appId);
                if (result.IsSuccess)
                {
                    result = ansySvr.AnsySendPlainTextMessage(ctx, msg);
                }
            }
            return result;
        }

        /// <summary>
        /// 异步发送纯文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult AnsySendSingleMessage(Context ctx, XTSingleTextMessage message)
        {
            // Delegates with an empty appId.
            return AnsySendSingleMessage(ctx, message, string.Empty);
        }

        /// <summary>
        /// 异步发送纯文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult AnsySendSingleMessage(Context ctx, XTSingleTextMessage msg, string appId)
        {
            XTSendResult result = new XTSendResult();
            if (ctx == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendSingleMessage", "ctx is null");
            }
            if (msg == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendSingleMessage", "message is null");
            }
            if (msg.Users == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsySendSingleMessage", "users is null");
            }
            AnsyMessageService ansySvr = new AnsyMessageService(ctx);
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, msg);

            // The lookup rewrites msg.Users only when it succeeds, so after a failure msg.Users
            // still holds the caller's ids.
            result = GetReceiveUsers(ctx, msg);
            if (result.IsSuccess)
            {
                XunTongMsgHelper.SendMsgByNewWay(ctx, msg, result, appId);
                if (result.IsSuccess)
                {
                    result = ansySvr.AnsySendSingleMessage(ctx, msg);
                }
            }
            else
            {
                // Among the queued methods, only this one logs the unmapped users on failure, and
                // only when IsShowAllXTMessage is on. The ids it logs are the caller's originals.
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Info("xuntong", "AnsySendSingleMessage error;user no map  " +
                        string.Join(",", msg.Users));
                }
            }
            return result;
        }

        /// <summary>
        /// 异步推送待办（发送带URL的图文消息）消息，有去完成回写状态
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult AnsyPushToDoMessage(Context ctx, XunTongMessage message)
        {
            XTSendResult result = new XTSendResult();
            if (ctx == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsyPushToDoMessage", "ctx is null");
            }
            if (message == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsyPushToDoMessage", "message is null");
            }
            if (message.Users == null)
            {
                result.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(result, "AnsyPushToDoMessage", "users is null");
            }
            AnsyMessageService ansySvr = new AnsyMessageService(ctx);
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, message);

            result = GetReceiveUsers(ctx, message);
            if (result.IsSuccess)
            {
                // The app is taken from message.AppId, not from a parameter. The bool return
                // chooses among the three queue calls below, and those run only if result is still
                // successful.
                bool isUnifiedProcess = XunTongMsgHelper.SendMsgByNewWay(ctx, message, result, message.AppId);
                if (result.IsSuccess)
                {
                    if (isUnifiedProcess)
                    {
                        if (message.toDoData != null)
                        {
                            message.toDoData.AppId = message.AppId;
                            message.toDoData.MsgSource = message.msgSource;
                            message.toDoData.MsgSummary = message.msgSummary;
                            message.toDoData.OriginalData = JsonUtil.Serialize(message, true);
                            // Creator must hold a value Convert.ToInt32 accepts, such as a numeric
                            // user id. A non-numeric string throws FormatException, which is not
                            // caught here, and a null string gives 0. The field is then
                            // overwritten with the open id returned for that user.
                            message.toDoData.Creator = ServiceFactory.GetService<IUserXunTongService>(ctx).GetXunTongOpenID(ctx, Convert.ToInt32(message.toDoData.Creator));
                            result = ansySvr.UnifiedProcessPushToDoMessage(ctx, message);
                        }
                        else
                        {
                            result = ansySvr.AnsyPushToDoMessage(ctx, message);
                        }
                    }
                    else
                    {
                        result = ansySvr.AnsySendMessage(ctx, message);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 异步修改待办状态
        /// </summary>
        /// <param name="ctx">用户权限</param>
        /// <param name="message">待办消息实体</param>
        public XTSendResult AnsyChangeMsgStatus(Context ctx, TodoStatusMessage message)
        {
            return AnsyChangeMsgStatus(ctx, message, string.Empty);
        }

        /// <summary>
        /// 异步修改待办状态
        /// </summary>
        /// <param name="ctx">用户权限</param>
        /// <param name="message">待办消息实体</param>
        public XTSendResult AnsyChangeMsgStatus(Context ctx, TodoStatusMessage message, string appId)
        {
            // SendMsgByNewWay writes into sendResult. The receiver lookup keeps its own result
            // object.
            XTSendResult sendResult = new XTSendResult();
            if (ctx == null)
            {
                sendResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(sendResult, "AnsyChangeMsgStatus", "ctx is null");
            }
            if (message == null)
            {
                sendResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(sendResult, "AnsyChangeMsgStatus", "message is null");
            }
            if (message.Users == null)
            {
                sendResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(sendResult, "AnsyChangeMsgStatus", "users is null");
            }
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, message);

            XTSendResult gerreceiveresult = GetReceiveUsers(ctx, message);
            // SendMsgByNewWay receives sendResult rather than gerreceiveresult, so the receiver
            // lookup only converts message.Users in place. Its own failure is returned before
            // any status change is sent.
            if (!gerreceiveresult.IsSuccess)
            {
                return gerreceiveresult;
            }
            // A false return selects the direct CommonMessageService path below. If sendResult
            // fails, the method returns before any status change is sent.
            bool isUnifiedProcess = XunTongMsgHelper.SendMsgByNewWay(ctx, message, sendResult, appId);
            if (!sendResult.IsSuccess)
            {
                return sendResult;
            }
            if (isUnifiedProcess)
            {
                AnsyMessageService ansySvr = new AnsyMessageService(ctx);
                bool isStart = ServiceFactory.GetService<IYunZhiJiaService>(ctx).IsStartUnifiedProcess(ctx);
                if (isStart)
                {
                    sendResult = ansySvr.UnifiedProcessChangeTodoStatus(ctx, message);
                }
                else
                {
                    sendResult = ansySvr.AnsyChangeMsgStatus(ctx, message);
                }
            }
            else
            {
                // When the unified process does not apply, the status change runs directly through
                // CommonMessageService instead of the queue.
                CommonMessageService comSvr = new CommonMessageService(ctx);
                sendResult = comSvr.ChangeMsgStatus(ctx, message);
            }
            return sendResult;
        }

        public void SendMessage(Context ctx, XunTongMessage message, List<string> users)
        {
            // Passes an empty account code and key. isOpenUser defaults to false, so the users are
            // mapped as user ids.
            SendMessage(ctx, message, users, string.Empty, "");
        }

        /// <summary>
        /// 同步发送消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        /// <param name="users">消息接收者列表</param>
        /// <param name="pubAcctCode">公共号编码</param>
        public void SendMessage(Context ctx, XunTongMessage message, List<string> users, string pubAcctCode, string spubAcctKey = "", bool isOpenUser = false)
        {
            if (ctx == null)
            {
                XuntongLogHelper.WriteXTLog("ctx is null");
            }
            if (message == null)
            {
                XuntongLogHelper.WriteXTLog("message is null");
            }
            if (users == null)
            {
                XuntongLogHelper.WriteXTLog("users is null");
            }
            MessageService msgsvr = new MessageService(ctx);
            // openUsers starts as the caller's list. It stays the same instance when isOpenUser is
            // true, or when GetXTUserFromUsers returns a sentinel list unchanged. In both cases
            // the PUSH_PUB_USERS expansion below rewrites the caller's own list.
            List<string> openUsers = users;
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, message);

            if (!isOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, users);
            }
            // isThrowEx is true here. A public account with no users, or any exception during the
            // lookup, reaches the caller as an ArgumentNullException. The return value can be
            // ignored because on success openUsers has already been expanded in place.
            GetReceiveUsers(ctx, openUsers, pubAcctCode, true);
            // If no user mapped to an open id, nothing is sent. This method returns nothing, so
            // that case shows only in the log, and only when IsShowAllXTMessage is on.
            if (openUsers != null && openUsers.Count() > 0)
            {
                msgsvr.Send(message, openUsers, pubAcctCode, spubAcctKey);
            }
            else
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Info("xuntong", "SendMessage error;user no map  " +
                        string.Join(",", users)); ;
                }
            }
        }

        /// <summary>
        /// 发送普通文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">普通文本消息内容</param>
        /// <param name="users">消息接收人</param>
        /// <param name="pubAcctCode">公共号编码 示例：GZH_XXXXXXXXXXXX</param>
        /// <param name="isOpenUser">pubAcctCodeList中的id是否是openid,如果不是，则后台会转化为openid</param>
        public void SendPlainTextMessage(Context ctx, string message, List<string> users, string pubAcctCode, string url, string pubAcctKey = "", bool isOpenUser = false)
        {
            // Follows the same steps as SendMessage with a user list: map unless the ids are
            // already open ids, expand the sentinel with an exception on failure, then send only
            // to a non-empty list.
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            List<string> openUsers = users;
            if (!isOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, users);
            }
            // A lookup failure throws before anything is sent.
            GetReceiveUsers(ctx, openUsers, pubAcctCode, true);

            if (openUsers != null && openUsers.Count() > 0)
            {
                commonSvr.SendPlainTextMessage(message, url, openUsers, pubAcctCode, pubAcctKey);
            }
            else
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Info("xuntong", "SendPlainTextMessage error;user no map  " +
                        string.Join(",", users)); ;
                }
            }
        }

        /// <summary>
        /// 发送纯文本消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="datetime"></param>
        /// <param name="users"></param>
        /// <param name="pubAcctCode"></param>
        /// <param name="url"></param>
        /// <param name="zipHtml"></param>
        /// <param name="pubAcctKey"></param>
        /// <param name="isOpenUser">pubAcctCodeList中的id是否是openid,如果不是，则后台会转化为openid</param>
        public void SendSingleMessage(Context ctx, string title, string message, string datetime, List<string> users, string pubAcctCode, string url, string zipHtml, string pubAcctKey = "", bool isOpenUser = false)
        {
            // Follows the same steps as the plain-text overload above, but the title, time, url
            // and zipped HTML go to CommonMessageService.SendSingleMessage.
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            List<string> openUsers = users;
            if (!isOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, users);
            }
            // Throws on a failed expansion, as in the other void senders.
            GetReceiveUsers(ctx, openUsers, pubAcctCode, true);
            if (openUsers != null && openUsers.Count() > 0)
            {
                commonSvr.SendSingleMessage(title, message, datetime, url, zipHtml, openUsers, pubAcctCode, pubAcctKey);
            }
            else
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Info("xuntong", "SendPlainTextMessage error;user no map  " +
                        string.Join(",", users)); ;
                }
            }
        }

        /// <summary>
        /// 同步发送纯文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult SendSingleMessage(Context ctx, XTSingleTextMessage msg)
        {
            XTSendResult successResult = new XTSendResult();
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            List<string> openUsers = msg.Users;
            // Unlike the queued methods, this path maps ids into a separate openUsers variable and
            // does not touch msg.Users until it actually sends.
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, msg);

            if (!msg.IsOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, msg.Users);
            }
            // isThrowEx is false, so a failed expansion comes back in successResult instead of as
            // an exception.
            successResult = GetReceiveUsers(ctx, openUsers, msg.PubAcctCode, false);
            if (successResult.IsSuccess && openUsers != null && openUsers.Count() > 0)
            {
                // msg.Users is reassigned only here, just before sending. The log in the else
                // branch prints msg.Users as it stands at that point.
                msg.Users = openUsers;
                successResult = commonSvr.SendSingleMessage(ctx, msg);
            }
            else
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Info("xuntong", "SendPlainTextMessage error;user no map  " +
                        string.Join(",", msg.Users)); ;
                }
            }
            return successResult;
        }

        /// <summary>
        /// 同步发送纯文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult SendSingleMessage(Context ctx, XTSingleTextMessage msg, string appId)
        {
            XTSendResult successResult = new XTSendResult();
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            List<string> openUsers = msg.Users;
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, msg);
            if (!msg.IsOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, msg.Users);
            }
            // The account code and key are filled before receiver resolution because the
            // PUSH_PUB_USERS expansion looks up the account by msg.PubAcctCode. On false,
            // successResult already holds the "appId not exist" failure set by
            // SetAccountCodeandKey and is returned as is.
            if (SetAccountCodeandKey(msg, successResult, appId))
            {
                successResult = GetReceiveUsers(ctx, openUsers, msg.PubAcctCode, false);
                // Sends only if the expansion succeeded and at least one open id remains.
                if (successResult.IsSuccess && openUsers != null && openUsers.Count() > 0)
                {
                    msg.Users = openUsers;
                    successResult = commonSvr.SendSingleMessage(ctx, msg);
                }
                else
                {
                    if (KDConfiguration.Current.IsShowAllXTMessage)
                    {
                        Logger.Info("xuntong", "SendSingleMessage error;user no map  " +
                            string.Join(",", msg.Users)); ;
                    }
                }
            }
            return successResult;
        }

        /// <summary>
        /// 同步发送普通文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult SendPlainTextMessage(Context ctx, XTPlainTextMessage msg, string appId)
        {
            XTSendResult successResult = new XTSendResult();
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            List<string> openUsers = msg.Users;
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, msg);
            if (!msg.IsOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, msg.Users);
                
            }
            // Same ordering reason as the single-text overload: the account must be known before
            // the sentinel expansion reads PubAcctCode.
            if (SetAccountCodeandKey(msg, successResult, appId))
            {
                successResult = GetReceiveUsers(ctx, openUsers, msg.PubAcctCode, false);
                if (successResult.IsSuccess && openUsers != null && openUsers.Count() > 0)
                {
                    msg.Users = openUsers;
                    successResult = commonSvr.SendPlainTextMessage(ctx, msg);
                }
                else
                {
                    if (KDConfiguration.Current.IsShowAllXTMessage)
                    {
                        Logger.Info("xuntong", "SendPlainTextMessage error;user no map  " +
                            string.Join(",", msg.Users)); ;
                    }
                }
            }
            return successResult;
        }

        /// <summary>
        /// 同步发送普通文本消息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        public XTSendResult SendPlainTextMessage(Context ctx, XTPlainTextMessage msg)
        {
            XTSendResult successResult = new XTSendResult();
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            List<string> openUsers = msg.Users;
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, msg);
            if (!msg.IsOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, msg.Users);
            }
            // Without an appId, the expansion uses whatever PubAcctCode the caller put on msg.
            successResult = GetReceiveUsers(ctx, openUsers, msg.PubAcctCode, false);
            if (successResult.IsSuccess && openUsers != null && openUsers.Count() > 0)
            {
                msg.Users = openUsers;
                successResult = commonSvr.SendPlainTextMessage(ctx, msg);
            }
            else
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Info("xuntong", "SendPlainTextMessage error;user no map  " +
                        string.Join(",", msg.Users)); ;
                }
            }
            return successResult;
        }

        /// <summary>
        /// 同步修改待办状态方法
        /// </summary>
        /// <param name="msg">修改代办状态消息实体</param>
        public XTSendResult ChangeMsgStatus(Context ctx, TodoStatusMessage msg)
        {
            XTSendResult successResult = new XTSendResult();
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            // If IsOpenUser is already true, msg.Users is used as given.
            List<string> openUsers = msg.Users;
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, msg);

            if (!msg.IsOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, msg.Users);
                // Unlike the other direct methods, msg.Users is replaced before the lookup, so the
                // sentinel expansion acts on msg.Users itself.
                msg.Users = openUsers;
            }
            //添加收件人
            successResult = GetReceiveUsers(ctx, msg.Users, msg.PubAcctCode, false);
            // There is no empty-list check, so the status change is sent even when no user mapped
            // to an open id.
            if (successResult.IsSuccess)
            {
                successResult = commonSvr.ChangeMsgStatus(ctx, msg);
            }
            return successResult;
        }

        /// <summary>
        /// 同步修改待办状态方法
        /// </summary>
        /// <param name="msg">修改代办状态消息实体</param>
        public XTSendResult ChangeMsgStatus(Context ctx, TodoStatusMessage msg, string appId)
        {
            XTSendResult successResult = new XTSendResult();
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            List<string> openUsers = msg.Users;
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, msg);
            // When SetAccountCodeandKey fails, nothing else runs, including the open-id mapping.
            if (SetAccountCodeandKey(msg, successResult, appId))
            {
                if (!msg.IsOpenUser)
                {
                    openUsers = GetXTUserFromUsers(ctx, msg.Users);
                }
                //添加收件人
                successResult = GetReceiveUsers(ctx, openUsers, msg.PubAcctCode, false);
                if (successResult.IsSuccess && openUsers != null && openUsers.Count() > 0)
                {
                    msg.Users = openUsers;
                    Guid result;
                    // Only a 32-character string that Guid.TryParse accepts, that is the
                    // digits-only form without hyphens or braces, takes the unified route. A
                    // 36-character hyphenated GUID parses but fails the length test, so it goes to
                    // ChangeMsgStatus.
                    if (Guid.TryParse(msg.MsgIds, out result) && msg.MsgIds.Length == 32)
                    {
                        // The loop makes one call per user, and each call gets the whole msg. The
                        // method returns the result of the last user's call, so with three users a
                        // failure on the first is hidden if the third succeeds.
                        foreach (var user in msg.Users)
                        {
                            //依据用户Id传递"Push_all_users"来推送所有的代办
                            if (user.Equals("PUSH_ALL_USERS"))
                            {
                                successResult = commonSvr.UnifiedProcessDealToDoByActivityId(ctx, msg);
                            }
                            else if (msg.Status.Equals("todo") && msg.IsDelete.Equals("2"))
                            {
                                successResult = commonSvr.UnifiedProcessDeleteTodoStatus(ctx, msg);
                            }
                            else
                            { successResult = commonSvr.UnifiedProcessChangeTodoStatus(ctx, msg); }
                        }
                    }
                    else
                    {
                        successResult = commonSvr.ChangeMsgStatus(ctx, msg);
                    }

                }
            }
            return successResult;
        }
        /// <summary>
        /// 根据流程id修改对应的代办状态
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="flowIds">统一待办流程Id</param>
        /// <returns></returns>
        public XTSendResult ChangeAssignProcessToCompleted(Context ctx, List<string> flowIds, string appId)
        {
            // Passes straight through to CommonMessageService. No receiver resolution or account
            // filling happens here.
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            XTSendResult result =commonSvr.UnifiedProcessChangeProssToCompleted(ctx, flowIds, appId);
            return result;
        }
        //作废
        public XTSendResult DeleteProcess(Context ctx, List<string> flowIds, string appId)
        {
            // Passes the flow ids and appId straight through. Nothing here checks them.
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            XTSendResult result = commonSvr.UnifiedProcessChangeProssToDeleted(ctx, flowIds, appId);
            return result;
        }
        //重置
        public XTSendResult ResetProcess(Context ctx, List<string> flowIds, string appId)
        {
            // Same direct delegation as the other flow-id operations.
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            XTSendResult result = commonSvr.UnifiedProcessChangeProcessToReset(ctx, flowIds, appId);
            return result;
        }

        /// <summary>
        /// (同步)发送消息
        /// 根据入参判断是发送到云之家还是企业微信
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        /// <returns></returns>
        public XTSendResult SendMessage(Context ctx, XunTongMessage message)
        {
            XTSendResult successResult = new XTSendResult();
            if (ctx == null)
            {
                successResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(successResult, "SendMessage", "ctx is null");
            }
            if (message == null)
            {
                successResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(successResult, "SendMessage", "message is null");
            }
            if (message.Users == null)
            {
                successResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(successResult, "SendMessage", "Users is null");
            }
            // This overload uses only the message's own PubAcctCode and key. It never consults a
            // light app.
            MessageService msgsvr = new MessageService(ctx);
            List<string> openUsers = message.Users;
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, message);

            if (!message.IsOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, message.Users);
            }
            // A false result comes back to the caller, and message.Users keeps its original ids
            // because it is reassigned only on the sending branch.
            successResult = GetReceiveUsers(ctx, openUsers, message.PubAcctCode, false);
            if (successResult.IsSuccess && openUsers != null && openUsers.Count() > 0)
            {
                message.Users = openUsers;
                successResult = msgsvr.SendMessage(ctx, message);
            }
            else
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Info("xuntong", "SendMessage error;user no map  " +
                        string.Join(",", message.Users)); ;
                }
            }
            return successResult;
        }

        /// <summary>
        /// (同步)发送消息（飞鸽同步开关）
        /// 根据入参判断是发送到云之家还是企业微信
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="message">消息实体</param>
        /// <returns></returns>
        public XTSendResult SendMessage(Context ctx, XunTongMessage message, string appId)
        {

            XTSendResult successResult = new XTSendResult();
            if (ctx == null)
            {
                successResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(successResult, "SendMessage", "ctx is null");
            }
            if (message == null)
            {
                successResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(successResult, "SendMessage", "message is null");
            }
            if (message.Users == null)
            {
                successResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(successResult, "SendMessage", "users is null");
            }
            // Loads the configuration at most once per instance and refreshes the routing flag
            // before every send.
            InitXunTongConfig(ctx);

            // The notify-center path follows the same steps as AnsySendMessage but queues the
            // message as single text.
            if (_sendMsgToNotifyCenter)
            {
                AnsyMessageService ansySvr = new AnsyMessageService(ctx);
                XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, message);

                successResult = GetReceiveUsers(ctx, message);
                if (successResult.IsSuccess)
                {
                    XunTongMsgHelper.SendMsgByNewWay(ctx, message, successResult, appId);
                    if (successResult.IsSuccess)
                    {
                        // The JSON round trip turns the XunTongMessage into an XTSingleTextMessage
                        // by matching property names. Json.NET ignores JSON properties with no
                        // matching member by default, so fields only XunTongMessage has are not in
                        // the queued message.
                        successResult = ansySvr.AnsySendSingleMessage(ctx, JsonConvert.DeserializeObject<XTSingleTextMessage>(JsonConvert.SerializeObject(message)));
                    }
                }
            }
            else
            {
                MessageService msgsvr = new MessageService(ctx);
                List<string> openUsers = message.Users;
                XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, message);

                if (!message.IsOpenUser)
                {
                    openUsers = GetXTUserFromUsers(ctx, message.Users);
                }
                // This path follows SendSingleMessage with an appId: account filling, then
                // in-place expansion, then a direct send.
                if (SetAccountCodeandKey(message, successResult, appId))
                {
                    successResult = GetReceiveUsers(ctx, openUsers, message.PubAcctCode, false);
                    if (successResult.IsSuccess && openUsers != null && openUsers.Count() > 0)
                    {
                        message.Users = openUsers;
                        successResult = msgsvr.SendMessage(ctx, message);
                    }
                    else
                    {
                        if (KDConfiguration.Current.IsShowAllXTMessage)
                        {
                            Logger.Info("xuntong", "SendMessage error;user no map  " +
                                string.Join(",", message.Users)); ;
                        }
                    }
                }
            }
            return successResult;
        }

        /// <summary>
        /// A list holding exactly one sentinel is returned as the same instance, unmapped, so later
        /// steps still recognise it. Any other list, including one with a sentinel among other ids,
        /// is mapped to open ids. users must not be null.
        /// </summary>
        public List<string> GetXTUserFromUsers(Context ctx, List<string> users)
        {
            if (users.Count == 1 && users[0] == pushAllUsers) { return users; }
            if (users.Count == 1 && users[0] == pushPubUsers) { return users; }
            return ServiceHelper.GetService<IUserXunTongService>().GetXunTongOpenIds(ctx, users);
        }

        /// <summary>
        /// 支持主体下，重新发送消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public XTSendResult XuntongRepeatSendMessage(Context ctx, ErrorLogMessage msg)
        {
            XunTongErrorLogService xunTong = new XunTongErrorLogService(ctx);
            return xunTong.XuntongRepeatSendMessage(ctx, msg);
        }

        /// <summary>
        /// 根据日志的类型获取错误的消息
        /// 错误消息接口
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="logType"></param>
        /// <returns></returns>
        public List<XTLogMessageInfo> GetXuntongErrorMsg(Context ctx, XTLogMsgParam logType)
        {
            List<XTLogMessageInfo> msglst = new List<XTLogMessageInfo>();
            XunTongErrorLogService msgService = new XunTongErrorLogService(ctx);
            List<XTLogMessageInfo> msginfolst = msgService.GetXuntongErrorMsg(ctx, logType);
            // The starting value -1 makes the first row count as a new id, provided no row id is
            // -1.
            int lastId = -1;
            // Rows are grouped only when they are adjacent. Ids 5, 5, 7 give two entries, and
            // entry 5 has both rows' resend lists. Ids 5, 7, 5 give three entries, because the
            // second 5 no longer matches lastId and is deserialized and added again.
            foreach (XTLogMessageInfo msginfo in msginfolst)
            {
                if (lastId != msginfo.id)
                {
                    lastId = msginfo.id;
                    try
                    {
                        msgService.DeserializeMsgBody(ctx, msginfo);
                        msglst.Add(msginfo);
                    }
                    catch (Exception ex)
                    {
                        // A row that fails to deserialize is marked and keeps its error text, but
                        // it is not added to the result. Later rows with the same id then find no
                        // entry and their resend lists are dropped.
                        msginfo.IsRealMsg = false;
                        msginfo.errorInfo = ex.Message;
                    }
                }
                else
                {
                    // Searches the kept entries for this id. The entry is normally the last one
                    // added, since a repeat row reaches here only right after a row with the same
                    // id.
                    var resultinfo = msglst.Where(a => a.id == msginfo.id).FirstOrDefault();
                    if (resultinfo != null)
                    {
                        resultinfo.ResendList.AddRange(msginfo.ResendList);
                    }
                }
            }
            // Every kept entry is passed to the debug log before returning.
            XuntongLogHelper.WritXTDebugLog(msglst);
            return msglst;
        }

        /// <summary>
        /// 拿到所有应用消息的错误消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public List<ErrorLogMessage> GetErrorLogList(Context ctx)
        {
            XunTongErrorLogService msgService = new XunTongErrorLogService(ctx);
            return msgService.GetErrorLogList(ctx);
        }

        /// <summary>
        /// 发送正文+url+一行文本消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public XTSendResult SendLightAppMessag(Context ctx, LightAppMessage message)
        {
            XTSendResult successResult = new XTSendResult();
            if (ctx == null)
            {
                successResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(successResult, "SendLightAppMessag", "ctx is null");
            }
            if (message == null)
            {
                successResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(successResult, "SendLightAppMessag", "message is null");
            }
            if (message.Users == null)
            {
                successResult.IsSuccess = false;
                return XuntongLogHelper.WriteXTLog(successResult, "SendLightAppMessag", "Users is null");
            }

            CommonMessageService commonSvr = new CommonMessageService(ctx);
            List<string> openUsers = message.Users;
            XunTongMsgHelper.InitSourceYunZhijiaReceiverInfo(ctx, message);

            if (!message.IsOpenUser)
            {
                openUsers = GetXTUserFromUsers(ctx, message.Users);
            }
            successResult = GetReceiveUsers(ctx, openUsers, message.PubAcctCode, false);
            if (successResult.IsSuccess && openUsers != null && openUsers.Count() > 0)
            {
                message.Users = openUsers;
                successResult = commonSvr.SendLightAppMessag(ctx, message);
            }
            else
            {
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Info("xuntong", "SendMessage error;user no map  " +
                        string.Join(",", message.Users)); ;
                }
            }
            return successResult;

        }
        /// <summary>
        /// 设置云之家的账户设置
        /// </summary>
        /// <param name="msg"></param>
        public bool SetAccountCodeandKey(AbstractXTMessage msg, XTSendResult result, string appId)
        {
            // If either the code or the key is blank, both are overwritten from the matching
            // system light app. If both are set, appId is ignored and the method returns true.
            // SingleOrDefault throws InvalidOperationException if two system light apps share the
            // same AppId.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(msg.PubAcctCode) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(msg.PubAcctKey))
            {
                LightApp app = LightApp.SystemLightApps.SingleOrDefault(a => a.AppId == appId);
                if (app == null)
                {
                    // The failure is written into the caller's result object. Callers must check
                    // the bool, because they return that same object.
                    result.IsSuccess = false;
                    result.Msg = string.Format("appId:{0} not exist", appId);
                    return false;
                }
                msg.PubAcctCode = app.AccountId;
                msg.PubAcctKey = app.AccountKey;
            }
            return true;
        }

        /// <summary>
        /// 获取收件人信息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="users">需要发送的人员openid集合，key为公众号Code</param>
        public XTSendResult GetReceiveUsers(Context ctx, AbstractXTMessage message)
        {
            // The result starts successful. If IsOpenUser is already true, nothing changes, so
            // repeated calls on the same message do no harm.
            XTSendResult result = new XTSendResult();
            result.IsSuccess = true;
            try
            {
                List<string> users = new List<string>();
                if (!message.IsOpenUser)
                {
                    // Only a list made of exactly the PUSH_PUB_USERS sentinel is expanded to the
                    // open ids of the public account's users. Every other list, including one
                    // holding PUSH_ALL_USERS, goes through GetXunTongOpenIds.
                    if (message.Users != null && message.Users.Count == 1 && message.Users[0] == pushPubUsers)
                    {
                        PublicAccountService pas = new PublicAccountService();
                        var fids = pas.GetPubFidByID(ctx, message.PubAcctCode);
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fids) && fids.Count > 0)
                        {
                            UserXunTongService uxt = new UserXunTongService();
                            var cssr = uxt.GetXTUserListByUserIDs(ctx, fids);
                            foreach (DynamicObject ob in cssr)
                            {
                                // Rows with a blank FOPENID are skipped, and duplicates are
                                // removed by checking the collected list. Rows a, a and a blank
                                // one give [a].
                                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(ob["FOPENID"]) && !users.Contains(ob["FOPENID"].ToString()))
                                {
                                    users.Add(ob["FOPENID"].ToString());
                                }
                            }
                        }
                        else
                        {
                            if (KDConfiguration.Current.IsShowAllXTMessage)
                            {
                                Logger.Info("BOS GetReceiveUsers", "has config no users");
                            }
                            // Returns before the rewrite, so message.Users still holds the
                            // sentinel and IsOpenUser stays false.
                            result.IsSuccess = false;
                            result.Msg = "users is null";
                            return result;
                        }
                    }
                    else
                    {
                        // An empty list skips the lookup and is replaced by a new empty list,
                        // still marked as open ids. The result stays successful, so callers go on
                        // with no receivers.
                        if (message.Users.Count() != 0)
                            users = ServiceHelper.GetService<IUserXunTongService>().GetXunTongOpenIds(ctx, message.Users);
                    }
                    // Setting IsOpenUser here is what makes a second call, or a later step that
                    // checks the flag, treat these ids as already mapped.
                    message.Users = users;
                    message.IsOpenUser = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes a failure carrying the exception text. message.Users and
                // IsOpenUser are then left as they were.
                Logger.Error("BOS GetReceiveUsers", ex.Message, ex);
                result.IsSuccess = false;
                result.Msg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 获取收件人信息
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="users">需要发送的人员openid集合，key为公众号Code</param>
        public XTSendResult GetReceiveUsers(Context ctx, List<string> users, string pubAcctCode, bool isThrowEx)
        {
            // This overload maps nothing. It only expands a PUSH_PUB_USERS sentinel in place, so
            // any other list comes back untouched with a successful result. Callers map ids
            // beforehand with GetXTUserFromUsers.
            XTSendResult result = new XTSendResult();
            result.IsSuccess = true;
            try
            {
                List<string> pushusers = new List<string>();
                if (users.Count == 1 && users[0].Equals(pushPubUsers))
                {
                    PublicAccountService pas = new PublicAccountService();
                    var fids = pas.GetPubFidByID(ctx, pubAcctCode);
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fids) && fids.Count > 0)
                    {
                        UserXunTongService uxt = new UserXunTongService();
                        var cssr = uxt.GetXTUserListByUserIDs(ctx, fids);
                        foreach (DynamicObject ob in cssr)
                        {
                            // Rows with a blank FOPENID are skipped.
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(ob["FOPENID"]) && !users.Contains(ob["FOPENID"].ToString()))
                            {
                                pushusers.Add(ob["FOPENID"].ToString());
                            }
                        }
                        // If every row had a blank open id, the list keeps the sentinel and the
                        // result is still successful.
                        if (pushusers.Count > 0)
                        {
                            // Clear followed by Add rewrites the list in place, so the caller's
                            // reference sees the open ids. The void senders rely on this because
                            // they ignore the return value.
                            users.Clear();
                            foreach (var p in pushusers)
                            {
                                users.Add(p);
                            }
                        }
                    }
                    else
                    {
                        if (KDConfiguration.Current.IsShowAllXTMessage)
                        {
                            Logger.Info("BOS GetReceiveUsers", "has config no users");
                        }
                        result.IsSuccess = false;
                        result.Msg = "users is null";
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BOS GetReceiveUsers", ex.Message, ex);
                result.IsSuccess = false;
                result.Msg = ex.Message;
            }
            // With isThrowEx, any failure, whether from the expansion or from a caught exception,
            // is raised as an ArgumentNullException built from result.Msg.
            if (isThrowEx && !result.IsSuccess)
            {
                throw new ArgumentNullException(result.Msg);
            }
            return result;
        }

        /// <summary>
        /// 重发，开发组调用。
        /// </summary>
        /// <param name="ctx"></param>
        public void RepeateSendMsg(Context ctx)
        {
            // Passes straight through to XunTongErrorLog.
            XunTongErrorLog log = new XunTongErrorLog();
            log.RepeateSendMsg(ctx);
        }

        /// <summary>
        /// 检查消息状态
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="token"></param>
        /// <param name="sourcetype"></param>
        /// <param name="sourceitemid"></param>
        /// <param name="openid"></param>
        /// <returns></returns>
        public ReportResult<string> CheckMsgStatus(Context ctx, string token, string sourcetype, string sourceitemid, string openid)
        {
            ReportResult<string> result = new ReportResult<string>();
            CommonMessageService commonSvr = new CommonMessageService(ctx);
            // Any exception from the status check becomes success false with the exception text,
            // so callers always get a ReportResult back.
            try
            {
                result = commonSvr.CheckMsgStatus(ctx, token, sourcetype, sourceitemid, openid);
            }
            catch (Exception ex)
            {
                result.success = false;
                result.error = ex.Message;
            }
            return result;
        }






        /// <summary>
        /// Sentinel receiver values that stand for a whole audience. == and Equals on strings
        /// compare ordinally and are case-sensitive, so only these exact spellings are recognised.
        /// </summary>
        private static string pushPubUsers = "PUSH_PUB_USERS";
        private static string pushAllUsers = "PUSH_ALL_USERS";
        private void InitXunTongConfig(Context ctx)
        {
            // Loads the parameter only if it is still unset, so one instance loads it at most
            // once, unless the load keeps returning null.
            if (_xunTongConfig == null)
            {
                SystemParameterService systemService = new SystemParameterService();
                _xunTongConfig = systemService.Load(ctx, 0, 0, "BOS_XunTongConfig", 0, true);
            }
            // The flag is read only when the object's type declares the property. Otherwise the
            // flag keeps its earlier value, which is false on a fresh instance.
            if (_xunTongConfig != null && _xunTongConfig.DynamicObjectType != null && _xunTongConfig.DynamicObjectType.Properties != null
                && _xunTongConfig.DynamicObjectType.Properties.ContainsKey("SendMsgToNotifyCenter"))
            {
                // Object2Bool falls back to false when the stored value cannot be read as a
                // boolean.
                _sendMsgToNotifyCenter = ObjectUtils.Object2Bool(_xunTongConfig["SendMsgToNotifyCenter"], false);
            }
        }
    }
}
