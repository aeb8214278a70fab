// Stand-in for the platform's Kingdee.BOS.Core.BusinessChart.BusinessChartCondition: the saved advanced filter of a business chart (BOS_BusinessChartCondition).
using Kingdee.BOS.Core.Permission;

namespace Kingdee.BOS.Core.BusinessChart
{
    public class BusinessChartCondition : DataRule
    {
        // The organisation isolation condition, "ORGID[-1000]" standing for the current organisation.
        public string SqlIsolationOrgListSetting { get; set; }
    }
}
