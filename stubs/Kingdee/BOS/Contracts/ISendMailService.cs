// Stand-in for the platform's Kingdee.BOS.Contracts.ISendMailService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.BusinessEntity;
    using Kingdee.BOS.BusinessEntity.Warn;

    public interface ISendMailService
    {
        ResultInfo SendMailMessage(Context ctx, MailWarnMessageInfo mailMsgInfo);
    }
}
