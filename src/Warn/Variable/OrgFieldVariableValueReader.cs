/*
 * Reads organization field variables. The display value comes from the referenced organization
 * object stored under the field key plus "_Ref". The raw value is left to the inherited lookup by
 * select field name. Fields that are not organization fields go to a base data reader and the
 * chain after it.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// 组织字段
    /// </summary>
    public class OrgFieldVariableValueReader : AbstractVariableValueReader
    {
        private AbstractVariableValueReader _nextReader;
        public OrgFieldVariableValueReader()
        {
            _nextReader = new BaseFieldVariableValueReader();
        }

        public override AbstractVariableValueReader NextReader
        {
            get
            {
                return _nextReader;
            }
        }

        /// <summary>
        /// 基础资料：默认是取基础资料Id，本方法是获取基础资料的显示值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGetDisplay(WarnRowData warnRowData, WarnVariableField wsField, out object val)
        {
            // If the "_Ref" column is missing, false is returned and no later reader is consulted,
            // because IsValid has already accepted the field.
            if (warnRowData.IsExistsField(wsField.FormField.Key + "_Ref"))
            {
                OrgField baseDataField = wsField.FormField as OrgField;
                val = GetRefValue(warnRowData, baseDataField);
                return true;
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 有效性处理
        /// <remarks>
        ///     组织字段
        /// </remarks>
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public override bool IsValid(WarnRowData warnRowData, WarnVariableField wsField)
        {
            if (wsField.FormField is OrgField)
            {
                return true;
            }
            return false;
        }

        public string GetRefValue(WarnRowData warnRowData, BaseDataField baseField)
        {
            var refRow = warnRowData[baseField.Key + "_Ref"] as DynamicObject;
            if (refRow == null)
            {
                return string.Empty;
            }
            // The display field key is mapped to a property name. An empty name, a missing
            // reference object or a null property value all give an empty string.
            string fieldName = baseField.GetRefPropertyNameByKey(baseField.SrcDisplayFieldName);
            if (!StringUtils.IsEmpty(fieldName))
            {
                return (refRow[fieldName] ?? "").ToString();
            }
            return string.Empty;
        }
    }
}
