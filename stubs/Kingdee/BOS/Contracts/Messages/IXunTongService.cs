// Stand-in for the platform's Kingdee.BOS.Contracts.Messages.IXunTongService: the members this library calls through it.
namespace Kingdee.BOS.Contracts.Messages
{
    using System.Collections.Generic;
    using Kingdee.BOS.Msg;

    public interface IXunTongService
    {
        void SendSingleMessage(Context ctx, string title, string message, string datetime, List<string> users, string pubAcctCode, string url, string zipHtml, string pubAcctKey = "", bool isOpenUser = false);
        XTSendResult SendSingleMessage(Context ctx, XTSingleTextMessage msg);
        XTSendResult AnsySendMessage(Context ctx, XunTongMessage message, string appId);
        XTSendResult AnsySendPlainTextMessage(Context ctx, XTPlainTextMessage msg, string appId);
        XTSendResult AnsySendSingleMessage(Context ctx, XTSingleTextMessage msg, string appId);
        XTSendResult AnsyChangeMsgStatus(Context ctx, TodoStatusMessage message);
        XTSendResult AnsySendPlainTextMessage(Context ctx, XTPlainTextMessage msg);
        XTSendResult AnsySendSingleMessage(Context ctx, XTSingleTextMessage message);
        XTSendResult SendMessage(Context ctx, XunTongMessage message);
        XTSendResult AnsyPushToDoMessage(Context ctx, XunTongMessage message);
        XTSendResult AnsySendSimpleTextMessage(Context ctx, XTPlainTextMessage msg);
        Kingdee.BOS.BusinessEntity.YunZhiJia.ReportResult<string> CheckMsgStatus(Context ctx, string token, string sourcetype, string sourceitemid, string openid);
    }
}
