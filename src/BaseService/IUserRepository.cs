/*
 * Declares a lookup that returns a user's password data as strings, by numeric user id.
 */
namespace Kingdee.BOS.App.Core.BaseService
{
    public interface IUserRepository
    {
        string[] GetUserPasswordInfo(long userId);
    }
}
