// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.GetConvertBusinessFlowsResult: the forms a form can push to or pull from, with the source bill's type and organisation.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public class GetConvertBusinessFlowsResult
    {
        public List<ConvertBillElement> Bills { get; set; }

        public string SrcBillTypeId { get; set; }

        public long SrcMainOrgId { get; set; }
    }
}
