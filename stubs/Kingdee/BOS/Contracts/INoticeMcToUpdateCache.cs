// Stand-in for the platform's Kingdee.BOS.Contracts.INoticeMcToUpdateCache, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface INoticeMcToUpdateCache
    {
    }
}
