/*
 * Picks a change handler from an object's runtime type, covering only Element and
 * EntityServiceRule and returning null otherwise; unlike
 * DefaultMetaDataChangeType.GetMetaChangeType it never sets a domain model on the handler.
 */
using Kingdee.BOS.App.Core.MetaChange;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Objects.Metadata;

using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.MetaChange
{
    /// <summary>
    /// 元数据变更帮助类
    /// </summary>
    internal class MetaChangeHelper
    {
        internal DefaultMetaDataChangeType GetMetaChangeType(object changeType)
        {
            if (changeType is Element)
            {
                return new ElementChangeType();
            }
            if (changeType is EntityServiceRule)
            {
                return new EntityRuleChangeType();
            }
            return null;
        }
    }
}
