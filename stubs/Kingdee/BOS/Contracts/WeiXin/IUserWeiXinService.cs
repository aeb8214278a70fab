// Stand-in for the platform's Kingdee.BOS.Contracts.WeiXin.IUserWeiXinService, a service contract of this library.
namespace Kingdee.BOS.Contracts.WeiXin
{
    public interface IUserWeiXinService
    {
    }
}
