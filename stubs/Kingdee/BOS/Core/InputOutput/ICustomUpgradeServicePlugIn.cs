// Stand-in for the platform's Kingdee.BOS.Core.InputOutput.ICustomUpgradeServicePlugIn: a plug-in that upgrades data from a source data centre.
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.InputOutput
{
    public interface ICustomUpgradeServicePlugIn
    {
        void Upgrade(Context ctx, Context source, Dictionary<string, object> globalVariable, ref IOperationResult result);
    }
}
