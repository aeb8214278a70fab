// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.PushByRuleKeyArgs: a push request that names its rule by key and forms.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.List;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public class PushByRuleKeyArgs
    {
        public string SourceFormId { get; set; }

        public string TargetFormId { get; set; }

        public string RuleKey { get; set; }

        public IEnumerable<ListSelectedRow> SelectedRows { get; set; }

        public string TargetBillTypeId { get; set; }

        public long TargetOrgId { get; set; }

        public Dictionary<string, object> CustomParams { get; set; }
    }
}
