// Stand-in for the platform's Kingdee.BOS.Core.Deploy.DeployConvertRuleMetaInfo: a conversion rule as it is deployed.
namespace Kingdee.BOS.Core.Deploy
{
    public class DeployConvertRuleMetaInfo : AbstractDeployMetaInfo
    {
        public string SourceFormId { get; set; }

        public string TargetFormId { get; set; }

        public string Status { get; set; }

        public bool IsDefault { get; set; }

        public bool Invisible { get; set; }
    }
}
