// Stand-in for the platform's Kingdee.BOS.Contracts.INetworkCtrlService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm.Metadata;
    using System.Collections.Generic;

    public interface INetworkCtrlService
    {
        List<NetworkCtrlObject> GetNetCtrlList(Context ctx, string filter);
        List<NetworkCtrlObject> GetNetCtrlList(Context ctx, string filter, List<ISqlParam> sqlParams);
        void BatchForceCommitNetCtrlByFID(Context ctx, List<string> fids);
        List<Kingdee.BOS.Core.NetworkCtrl.NetworkCtrlResult> BatchBeginNetCtrl(Context ctx, NetworkCtrlObject networkCtrlObj, List<Kingdee.BOS.Core.NetworkCtrl.NetWorkRunTimeParam> billParamList, bool isSingleFail = false);
        bool BatchCommitNetCtrl(Context ctx, List<Kingdee.BOS.Core.NetworkCtrl.NetworkCtrlResult> netWorkCtrlResults);
    }
}
