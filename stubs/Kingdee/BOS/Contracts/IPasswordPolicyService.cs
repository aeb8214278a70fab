// Stand-in for the platform's Kingdee.BOS.Contracts.IPasswordPolicyService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Orm.DataEntity;

    public interface IPasswordPolicyService
    {
        bool CheckPassword(Context ctx, string password);
        bool CheckPassword(Context ctx, long userId, string salt, string password, DynamicObject obj = null);
    }
}
