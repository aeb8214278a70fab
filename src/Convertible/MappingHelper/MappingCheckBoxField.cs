/*
 * Writes a boolean into the target check-box property of DataEntity from the mapped source value.
 */
using System.Runtime.CompilerServices;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.App.Core.Convertible.MappingHelper;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// CheckBox映射转换
    /// </summary>
    class MappingCheckBoxField:MappingField
    {
        public override void MappingValue()
        {
            bool mapBoolValue = false;
            // Only a value whose text is exactly "1" maps to true. Null, "0" and any other text
            // map to false.
            if (MapValue != null && MapValue.ToString() == "1")
            {
                mapBoolValue = true;
            }
            TargetField.DynamicProperty.SetValue(DataEntity, mapBoolValue);
        }
    }

}
