// Stand-in for the platform's Kingdee.BOS.Core.Warn.Reader.BasePropertyFieldVariableReader: reads a base-data property field from the referenced object of a row.
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Warn.Reader
{
    public class BasePropertyFieldVariableReader
    {
        public object GetPropertyFieldValue(WarnRowData rowData, BaseDataField baseDataField, BasePropertyField propertyField)
        {
            DynamicObject refObject = rowData.Get(baseDataField.Key + "_Ref") as DynamicObject;
            if (refObject == null)
            {
                return null;
            }
            string key = string.IsNullOrEmpty(propertyField.SrcDisplayFieldName)
                ? (propertyField.SourceField == null ? propertyField.Key : propertyField.SourceField.Key)
                : propertyField.SrcDisplayFieldName;
            return baseDataField.GetRefPropertyValue(refObject, key);
        }
    }
}
