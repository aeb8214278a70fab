/*
 * Declares a password check that returns its verdict as a ResultInfo for the given context.
 */
using Kingdee.BOS.BusinessEntity;

namespace Kingdee.BOS.App.Core.PasswordPolicer
{
    internal interface IPasswordPolicer
    {
        ResultInfo VerifyPassword(Context ctx, string password);
    }
}
