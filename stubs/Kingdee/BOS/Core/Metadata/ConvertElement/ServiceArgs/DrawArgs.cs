// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.DrawArgs: a request to draw selected source rows into an existing target bill.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public class DrawArgs : ConvertServiceArgs
    {
        public DrawArgs(ConvertRuleElement convertRule, DynamicObject targetDataObject, IEnumerable<ListSelectedRow> selectedRows)
        {
            this.ConvertRule = convertRule;
            this.TargetDataObject = targetDataObject;
            this.SelectedRows = selectedRows;
        }

        public DynamicObject TargetDataObject { get; set; }

        public IEnumerable<ListSelectedRow> SelectedRows { get; set; }

        // An extra condition on the source rows.
        public string ConvertFilter { get; set; }
    }
}
