// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.PushArgs: a request to push selected source rows to new target bills.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.List;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public class PushArgs : ConvertServiceArgs
    {
        public PushArgs(ConvertRuleElement convertRule, IEnumerable<ListSelectedRow> selectedRows)
        {
            this.ConvertRule = convertRule;
            this.SelectedRows = selectedRows;
        }

        public IEnumerable<ListSelectedRow> SelectedRows { get; set; }

        public string TargetBillTypeId { get; set; }

        public long TargetOrgId { get; set; }

        public int EntryUpperLimitValue { get; set; }
    }
}
