// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.GetTargetOptionalOrgsArgs: a request for the organisations a converted bill may belong to.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.List;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public class GetTargetOptionalOrgsArgs
    {
        public ConvertRuleElement Rule { get; set; }

        public BusinessInfo SrcBusinessInfo { get; set; }

        public BusinessInfo TrgBusinessInfo { get; set; }

        public IEnumerable<ListSelectedRow> SelectedRows { get; set; }
    }
}
