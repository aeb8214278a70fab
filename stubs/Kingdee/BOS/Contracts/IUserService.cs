// Stand-in for the platform's Kingdee.BOS.Contracts.IUserService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.BusinessEntity;
    using Kingdee.BOS.BusinessEntity.Warn;
    using System.Collections.Generic;

    public interface IUserService
    {
        void SaveUserPassport(Context ctx, Kingdee.BOS.BusinessEntity.UserManager.UserPassportInfo passportInfo);

        void UpdateUserPassportId(Context ctx, System.Collections.Generic.List<Kingdee.BOS.ProductModel.LoggedOnUserInfo> users);

        Kingdee.BOS.BusinessEntity.ResultInfo UpdateUserGroup(Context ctx, System.Collections.Generic.List<Kingdee.BOS.BusinessEntity.UserManager.RegUserInfo> userList);

        Kingdee.BOS.BusinessEntity.UserManager.UserPersonalInfo GetUserPersonalInfo(Context ctx);

        void ResetUserLic(Context ctx, string productInstanceID);
        List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> GetAllUsers(Context ctx);
        void ResetUserLicPassPortID(Context ctx, string productInstanceID);
        List<MailInfo> GetUserEmailsById(Context ctx, List<string> UserIds);
        List<Kingdee.BOS.Msg.PhoneInfo> GetUsePhoneById(Context ctx, List<string> UserIds);
        ResultInfo UpdateDBUserInfo(Context ctx);
        void SaveRegUserLog(Context ctx, string operateName, string regUserName, string operateResult, string description, ref int errorCount);
        ResultInfo KickOffALLUser(Context ctx);
        User GetUser(Context ctx, string username);
    }
}
