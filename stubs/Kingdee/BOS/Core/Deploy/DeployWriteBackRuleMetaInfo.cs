// Stand-in for the platform's Kingdee.BOS.Core.Deploy.DeployWriteBackRuleMetaInfo: a write-back rule as it is deployed.
namespace Kingdee.BOS.Core.Deploy
{
    public class DeployWriteBackRuleMetaInfo : AbstractDeployMetaInfo
    {
        public string SourceFormId { get; set; }

        public string TargetFormId { get; set; }

        public LocaleValue Description { get; set; }

        public bool AutoFitFreeFlow { get; set; }

        public bool AutoFitAllFlows { get; set; }

        public string ForbidStatus { get; set; }
    }
}
