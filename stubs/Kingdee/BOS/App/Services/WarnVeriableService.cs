// Stand-in for the workflow engine's alert variable service (Kingdee.BOS.Contracts.Workflow.IWarnVeriableService): the engine is
// not reachable here, so it answers as when unreachable: no variables, no members.
namespace Kingdee.BOS.App.Services
{
    using System.Collections.Generic;
    using Kingdee.BOS.Contracts.Workflow;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Warn.Message;

    public class WarnVeriableService : IWarnVeriableService
    {
        public List<WarnMessageVeriable> GetVeriables(Context ctx, BusinessInfo warnSolutionInfo, BusinessInfo warnDataSourceInfo, List<WarnMessageVeriable> veriables, string[] entryKeys = null)
        {
            return new List<WarnMessageVeriable>();
        }

        public WarnMessageMembers GetWarnMessageMembers(Context ctx, string memberIds)
        {
            return new WarnMessageMembers();
        }
    }
}
