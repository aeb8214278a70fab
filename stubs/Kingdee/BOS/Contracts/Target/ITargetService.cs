// Stand-in for the platform's Kingdee.BOS.Contracts.Target.ITargetService: the members this library calls through it.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Target;
using Kingdee.BOS.Core.Target;

namespace Kingdee.BOS.Contracts.Target
{
    public interface ITargetService
    {
        void DeleteTargetValue(Context ctx, string targetId);

        ResultInfo ManualRun(Context ctx, string targetId);

        List<TargetUseObjectModel> GetTargetUseObjectList(Context ctx, string objectId);

        TargetValue GetTargetValue(Context ctx, string targetId, string dimenId, string useObjId);

        TargetValue GetTargetValue(Context ctx, TargetUseObjectModel targetUseObj, string dimenValue);
    }
}
