/*
 * Declares a per-user verification error counter: it records errors and checks whether a maximum
 * has been reached.
 */
namespace Kingdee.BOS.App.Core.BaseService.UserVerify
{
    internal interface IUserVerifyErrorCounter
    {
        bool IsMaxCount(Context ctx, long useId);
        void Count(Context ctx, long userId);
    }
}
