using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public partial class WarnMessageVeriableHelper
    {
        /// <summary>
        /// The shown value of a base-data variable: the property of the referenced object named by
        /// the variable's display field (its number or name, say). An empty string when the row
        /// holds no referenced object.
        /// </summary>
        public static string GetVeriableRefValue(FormMetadata dataMetadata, DynamicObject data, WarnMessageVeriable veriable, BusinessInfo info)
        {
            BaseDataField field = (veriable.Field ?? info.GetField(veriable.FiledName)) as BaseDataField;
            DynamicObject refObject = data == null || !data.DynamicObjectType.Properties.Contains(veriable.FiledName)
                ? null : data[veriable.FiledName] as DynamicObject;
            if (field == null || refObject == null)
            {
                return string.Empty;
            }
            string displayKey = string.IsNullOrEmpty(veriable.SrcDisplayFieldName) ? field.SrcDisplayFieldName : veriable.SrcDisplayFieldName;
            return Convert.ToString(field.GetRefPropertyValue(refObject, displayKey));
        }
    }
}
