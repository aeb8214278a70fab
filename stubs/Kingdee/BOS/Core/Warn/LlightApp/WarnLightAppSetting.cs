// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnLightAppSetting: how an alert plan shows in the light app.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class WarnLightAppSetting
    {
        public WarnLightAppSetting()
        {
            this.AllVariableFields = new List<WarnNameVariableField>();
            this.SummaryFields = new List<WarnNameVariableField>();
        }

        public int Id { get; set; }

        public string WarnSoluctionId { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public string ContentFormat { get; set; }

        public LocaleValue TitleLocaleValue { get; set; }

        public LocaleValue ContentLocaleValue { get; set; }

        public List<WarnNameVariableField> AllVariableFields { get; set; }

        public List<WarnNameVariableField> SummaryFields { get; set; }

        public WarnLightAppDetialSetting WarnLightAppDetialSetting { get; set; }

        public List<WarnNameVariableField> AllSummaryVariableFields
        {
            get
            {
                List<WarnNameVariableField> fields = new List<WarnNameVariableField>(this.SummaryFields ?? new List<WarnNameVariableField>());
                WarnLightAppDetialSetting detail = this.WarnLightAppDetialSetting;
                if (detail != null)
                {
                    fields.Add(detail.GroupField);
                    fields.Add(detail.SummaryField);
                    if (detail.DisplayFields != null)
                    {
                        fields.AddRange(detail.DisplayFields);
                    }
                }
                return fields.Where(x => x != null).GroupBy(x => x.Field).Select(x => x.First()).ToList();
            }
        }
    }
}
