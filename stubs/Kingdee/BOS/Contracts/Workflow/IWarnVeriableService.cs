// Stand-in for the platform's Kingdee.BOS.Contracts.Workflow.IWarnVeriableService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts.Workflow
{
    public interface IWarnVeriableService
    {
        System.Collections.Generic.List<Kingdee.BOS.Core.Warn.Message.WarnMessageVeriable> GetVeriables(Context ctx, Kingdee.BOS.Core.Metadata.BusinessInfo warnSolutionInfo, Kingdee.BOS.Core.Metadata.BusinessInfo warnDataSourceInfo, System.Collections.Generic.List<Kingdee.BOS.Core.Warn.Message.WarnMessageVeriable> veriables, string[] entryKeys = null);

        Kingdee.BOS.Core.Warn.Message.WarnMessageMembers GetWarnMessageMembers(Context ctx, string memberIds);
    }
}
