// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnSoultionData: the metadata an alert plan runs on (plan, alert object, data source).
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Warn
{
    public class WarnSoultionData
    {
        public WarnSoultionData(string solutionId, FormMetadata solutionFormMetadata, FormMetadata dataObjectFormMetadata, FormMetadata dataSourceFormMetadata)
        {
            this.SolutionId = solutionId;
            this.SolutionFormMetadata = solutionFormMetadata;
            this.DataObjectFormMetadata = dataObjectFormMetadata;
            this.DataSourceFormMetadata = dataSourceFormMetadata;
        }

        public string SolutionId { get; private set; }

        public FormMetadata SolutionFormMetadata { get; private set; }

        public FormMetadata DataObjectFormMetadata { get; private set; }

        public FormMetadata DataSourceFormMetadata { get; private set; }

        public BusinessInfo SolutionBusinessInfo
        {
            get { return this.SolutionFormMetadata == null ? null : this.SolutionFormMetadata.BusinessInfo; }
        }

        public BusinessInfo DataObjectBusinessInfo
        {
            get { return this.DataObjectFormMetadata == null ? null : this.DataObjectFormMetadata.BusinessInfo; }
        }

        public BusinessInfo DataSourceBusinessInfo
        {
            get { return this.DataSourceFormMetadata == null ? null : this.DataSourceFormMetadata.BusinessInfo; }
        }
    }
}
