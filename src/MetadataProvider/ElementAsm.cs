using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.MetadataProvider
{
    /// <summary>
    /// 要素及其外观的二元组
    /// </summary>
    public struct ElementAsm
    {
        /// <summary>
        /// 要素元数据
        /// </summary>
        public Element El;

        /// <summary>
        /// 外观元数据
        /// </summary>
        public Appearance Ap;
    }
}
