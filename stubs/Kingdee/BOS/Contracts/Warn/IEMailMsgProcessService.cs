// Stand-in for the platform's Kingdee.BOS.Contracts.Warn.IEMailMsgProcessService: the members this library calls through it.
namespace Kingdee.BOS.Contracts.Warn
{
    public interface IEMailMsgProcessService
    {
        string CreateApprovalUrl(Context ctx, string userName, string assignId, string formId, string serverUrl, string pkid);
    }
}
