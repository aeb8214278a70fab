/*
 * Reads drop-down field variables. The raw value is the stored item value, read by the select
 * field name. The display value is the caption of the enum item whose value matches it. Combo
 * fields stop here, and every other field goes to the default reader, which ends the chain.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// 枚举字段（下拉）
    /// </summary>
    public class ComboFieldVariableValueReader : AbstractVariableValueReader
    {
        private AbstractVariableValueReader _nextReader;
        public ComboFieldVariableValueReader() {
            // The default reader accepts every field, so nothing passes beyond it.
            _nextReader = new DefaultVariableValueReader();
        }

        public override AbstractVariableValueReader NextReader
        {
            get
            {
                return _nextReader;
            }
        }

        /// <summary>
        /// 从强类型实体行获取字段值(显示值)
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGetDisplay(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            // A missing column returns false. A present column always returns true, even when no
            // caption is found and the result is an empty string.
            if (warnRowData.IsExistsField(wsField.SelectFieldName))
            {
                val = GetComboName(warnRowData, wsField);
                return true;
            }

            val = null;
            return false;
        }

        /// <summary>
        /// 从强类型实体行获取字段值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGet(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            if (warnRowData.IsExistsField(wsField.SelectFieldName))
            {
                val = warnRowData[wsField.SelectFieldName];
                return true;
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 有效性处理
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public override bool IsValid(WarnRowData warnRowData, WarnVariableField wsField) {
            if (wsField.FormField is ComboField)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 如果为枚举类型，则获取枚举的显示Caption
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public string GetComboName(WarnRowData warnRowData, WarnVariableField wsField)
        {
            string capiton = string.Empty;
            // The select field column is indexed without a check, so callers must check
            // IsExistsField first, as TryGetDisplay does.
            object val = warnRowData[wsField.SelectFieldName];
            var comField = wsField.FormField as ComboField;
            DynamicObject enumObject = comField.EnumObject;
            // A missing EnumObject, a null stored value or no item with a matching value all leave
            // the caption empty.
            if (enumObject != null)
            {
                DynamicObjectCollection dynObjColl = enumObject["Items"] as DynamicObjectCollection;
                foreach (DynamicObject dynObj in dynObjColl)
                {
                    // Both sides go through ObjectUtils.GetString and are compared as strings, and
                    // the first matching item wins.
                    if (val != null && ObjectUtils.GetString(dynObj["Value"]) == ObjectUtils.GetString(val))
                    {
                        capiton = ObjectUtils.GetString(dynObj["Caption"]);
                        break;
                    }
                }
            }
            return capiton;
        }
    }
}
