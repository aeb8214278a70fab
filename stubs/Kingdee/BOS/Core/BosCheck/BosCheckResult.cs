// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.BosCheckResult: one finding of a check on one object.
namespace Kingdee.BOS.Core.BosCheck
{
    public class BosCheckResult
    {
        public BosCheckResult()
        {
        }

        // A finding of a check plug-in names the plug-in's class, so a repair can create it again.
        public BosCheckResult(AbstractMetadataBosCheckPlugIn plugIn)
        {
            this.CheckPlugInName = plugIn.GetType().AssemblyQualifiedName;
        }

        public string CheckObject { get; set; }

        public string CheckPlugInName { get; set; }

        public string CheckSubItemCode { get; set; }

        public string CheckSubItemName { get; set; }

        public BosCheckInfo.BosCheckResultType CheckResultType { get; set; }

        public string CheckResult { get; set; }

        public bool SupportRepair { get; set; }

        public string RepairParameters { get; set; }
    }
}
