// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertMetaData: the stored metadata of a conversion flow.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertMetaData : AbstractBusinessMetadata
    {
        public ConvertFlowElement Flow { get; set; }
    }
}
