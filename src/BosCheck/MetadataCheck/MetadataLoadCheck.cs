/*
 * Declares only the name and description of the metadata load check; Check is inherited unchanged
 * from AbstractMetadataBosCheck.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 元数据加载检测
    /// </summary>
    public class MetadataLoadCheck : AbstractMetadataBosCheck
    {
        public MetadataLoadCheck()
        {
            CheckItem = new BosCheckInfo()
            {
                Name = "元数据加载检测",
                Desc = "检查元数据是否可以正常加载"
            }; 
        }
    }
}
