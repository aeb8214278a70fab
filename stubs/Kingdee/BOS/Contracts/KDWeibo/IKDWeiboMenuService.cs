// Stand-in for the platform's Kingdee.BOS.Contracts.KDWeibo.IKDWeiboMenuService, a service contract of this library.
namespace Kingdee.BOS.Contracts.KDWeibo
{
    public interface IKDWeiboMenuService
    {
    }
}
