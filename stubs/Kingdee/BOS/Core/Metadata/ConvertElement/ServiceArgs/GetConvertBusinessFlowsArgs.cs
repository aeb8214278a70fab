// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.GetConvertBusinessFlowsArgs: a request for the forms a form can push to or pull from.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public class GetConvertBusinessFlowsArgs
    {
        public string FormId { get; set; }

        public FormOperationEnum Operation { get; set; }

        public ListSelectedRowCollection SelectedRows { get; set; }

        public Dictionary<string, object> CustomParams { get; set; }
    }
}
