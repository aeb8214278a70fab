// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BusinessService.AutoPushBusinessServiceMeta: a business service of a form operation, with its settings.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.BusinessService
{
    public class AutoPushBusinessServiceMeta : FormBusinessService
    {
        public string RealSourceFormId { get; set; }

        public string TargetFormId { get; set; }

        public string ConvertRuleKey { get; set; }

        public bool IsDraftWhenSaveFail { get; set; }
    }
}
