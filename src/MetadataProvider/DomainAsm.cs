using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;

namespace Kingdee.BOS.App.Core.MetadataProvider
{
    /// <summary>
    /// 域及其表单的二元组
    /// </summary>
    public struct DomainAsm
    {
        /// <summary>
        /// 表单元数据
        /// </summary>
        public FormMetadata Fm;

        /// <summary>
        /// 域元数据
        /// </summary>
        public DomainModel Dm;
    }
}
