using Kingdee.BOS.App.Core.Convertible.MappingHelper;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 辅助资料映射转换
    /// </summary>
    class MappingAssistantField : MappingBaseDataField
    {
    }
}
