// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnLightAppDetialSetting: grouping, summing and shown fields of a light-app setting.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class WarnLightAppDetialSetting
    {
        public WarnLightAppDetialSetting()
        {
            this.DisplayFields = new List<LightAppDisplayField>();
        }

        public int Id { get; set; }

        public string WarnSoluctionId { get; set; }

        public string GroupFieldName { get; set; }

        public string SummaryFieldName { get; set; }

        public string TitleColor { get; set; }

        public WarnNameVariableField GroupField { get; set; }

        public WarnNameVariableField SummaryField { get; set; }

        public List<LightAppDisplayField> DisplayFields { get; set; }
    }
}
