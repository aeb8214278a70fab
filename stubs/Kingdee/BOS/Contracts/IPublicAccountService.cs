// Stand-in for the platform's Kingdee.BOS.Contracts.IPublicAccountService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Orm.DataEntity;
    using System;

    public interface IPublicAccountService
    {
        DynamicObject GetPublicAccountByID(Context ctx, long id);
        string GetAccountKeyByID(Context ctx, string Accountid);
        Tuple<bool, string, string> GetBusinessApprovalPublicAcct(Context ctx);
        string GetPlaintext(Context ctx, string historyStoragePlaintext, string ciphertext);
    }
}
