// Stand-in for the platform's Kingdee.BOS.Contracts.IOnLineViewService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface IOnLineViewService
    {
        Kingdee.BOS.Core.Objects.OnLineView.OnLineView GetSwfInfo(Context ctx, string fileid);
    }
}
