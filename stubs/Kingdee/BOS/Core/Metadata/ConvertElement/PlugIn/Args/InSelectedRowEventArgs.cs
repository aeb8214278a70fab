// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.InSelectedRowEventArgs: how the selected rows limit the source query; a plug-in may give its own key parameter, join table or condition.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class InSelectedRowEventArgs : EventArgs
    {
        public InSelectedRowEventArgs(Context context, BusinessInfo sourceBusinessInfo, IEnumerable<ListSelectedRow> selectedRows, string keyFieldName, string inSelectedRowsSQL)
        {
            this.Context = context;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.SelectedRows = selectedRows;
            this.KeyFieldName = keyFieldName;
            this.InSelectedRowsSQL = inSelectedRowsSQL;
        }

        public Context Context { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public IEnumerable<ListSelectedRow> SelectedRows { get; private set; }

        public string KeyFieldName { get; private set; }

        public string InSelectedRowsSQL { get; set; }

        public SqlParam SqlParamPKValues { get; set; }

        public ExtJoinTableDescription JoinTable { get; set; }
    }
}
