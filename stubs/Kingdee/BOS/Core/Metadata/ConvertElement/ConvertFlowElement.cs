// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertFlowElement: a conversion flow: its forms and the paths between them.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertFlowElement : Element
    {
        public List<ConvertBillElement> Bills { get; set; } = new List<ConvertBillElement>();

        public List<ConvertPathElement> Paths { get; set; } = new List<ConvertPathElement>();
    }
}
