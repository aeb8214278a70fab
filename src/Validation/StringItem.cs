using Kingdee.BOS.Util;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 数据校验字符串项
    /// </summary>
    public struct StringItem
    {
        /// <summary>
        /// 字符串的值
        /// </summary>
        public string StringValue;
        /// <summary>
        /// 扩展的数据实体
        /// </summary>
        public ExtendedDataEntity ExtendedDataEntity;
    }
}
