// Stand-in for the platform's Kingdee.BOS.Contracts.IBackAppService: the background computing service, a contract no class of this library implements.
using Kingdee.BOS.Computing;

namespace Kingdee.BOS.Contracts
{
    public interface IBackAppService
    {
        void SubmitTask(Context ctx, BackAppTask task);
    }
}
