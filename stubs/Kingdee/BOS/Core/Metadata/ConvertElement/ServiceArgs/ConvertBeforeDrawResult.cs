// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.ConvertBeforeDrawResult: the filter of the source rows a target bill may draw.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public class ConvertBeforeDrawResult
    {
        public string FilterClauseWihtKey { get; set; }
    }
}
