// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertBillElement: a form taking part in a conversion flow.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertBillElement : Element
    {
        public string FormID { get; set; }
    }
}
