/*
 * Resolves warning variables bound to base data fields, as one link in a chain of readers: a link
 * that accepts a field through IsValid answers alone, and any other field goes to NextReader. The
 * raw value comes from the row column named by the field key plus "_Id". The display value comes
 * from the referenced object stored under the key plus "_Ref". The static helpers read single
 * properties of that referenced object: the display, name, number or msterID property. Fields that
 * are not base data go on to the base property reader.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// 基础资料字段
    /// </summary>
    public class BaseFieldVariableValueReader : AbstractVariableValueReader
    {
        private AbstractVariableValueReader _nextReader = null;
        /// <summary>
        /// Each instance builds its own successor, so constructing this reader also builds the rest
        /// of the chain: the base property, decimal, combo and default readers.
        /// </summary>
        public BaseFieldVariableValueReader() {
            this._nextReader = new BasePropertyFieldVariableValueReader();
        }

        public override AbstractVariableValueReader NextReader
        {
            get
            {
                return this._nextReader;
            }
        }

        /// <summary>
        /// 显示值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGetDisplay(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            // The "_Ref" column is checked first because GetRefValue indexes it directly. When it
            // is missing the method returns false, and since IsValid has already accepted the
            // field, no later reader is tried.
            if (warnRowData.IsExistsField(wsField.FormField.Key + "_Ref"))
            {
                BaseDataField baseDataField = wsField.FormField as BaseDataField;
                val = GetRefValue(warnRowData, baseDataField);
                return true;
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 获取真实值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGet(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            // The stored identifier is the real value, not the display text. For a field keyed F1
            // the column read is F1_Id.
            if (warnRowData.IsExistsField(wsField.FormField.Key + "_Id"))
            {
                val = warnRowData[wsField.FormField.Key + "_Id"];
                return true;
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 有效性处理
        /// <remarks>
        ///     基础资料字段
        /// </remarks>
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public override bool IsValid(WarnRowData warnRowData, WarnVariableField wsField) {
            // Every field typed as BaseDataField, subclasses included, is claimed here, so readers
            // further down the chain never see it.
            if (wsField.FormField is BaseDataField) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 基础资料：默认是取基础资料Id，本方法是获取基础资料的显示值
        /// <remarks>
        ///     规则:如果存在Key_Ref引用
        /// </remarks>
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="baseField"></param>
        /// <returns></returns>
        public static string GetRefValue(WarnRowData warnRowData, BaseDataField baseField)
        {
            // A string display value is returned unchanged and any other non-null value goes
            // through ToString. Null becomes an empty string, so the result is never null.
            object val = GetRefObjectValue(warnRowData, baseField);
            if (val is string) {
                return val as string;
            }
            else if (val != null) {
                return val.ToString();
            }
            return string.Empty;
        }

        public static string GetRefNameValue(WarnRowData warnRowData, BaseDataField baseField)
        {

            // Reads the name property of the referenced object. A missing reference object, an
            // empty property name or a null value all give an empty string.
            var refRow = warnRowData[baseField.Key + "_Ref"] as DynamicObject;
            if (refRow == null)
            {
                return string.Empty;
            }
            string fieldName = baseField.NameProperty.PropertyName;
            if (!StringUtils.IsEmpty(fieldName))
            {
                return (refRow[fieldName] ?? "").ToString();
            }
            return string.Empty;
        }
        public static string GetRefNumberValue(WarnRowData warnRowData, BaseDataField baseField)
        {
            // Works like GetRefNameValue, but reads the number property.
            var refRow = warnRowData[baseField.Key + "_Ref"] as DynamicObject;
            if (refRow == null)
            {
                return string.Empty;
            }
            string fieldName = baseField.NumberProperty.PropertyName;
            if (!StringUtils.IsEmpty(fieldName))
            {
                return (refRow[fieldName] ?? "").ToString();
            }
            return string.Empty;
        }
        public static bool GetRefmsterID(WarnRowData warnRowData, BaseDataField baseField, out object val)
        {
            val = null;
            var refRow = warnRowData[baseField.Key + "_Ref"] as DynamicObject;
            if (refRow == null)
            {
                return false;
            }
            string fieldName = "msterID";

            // The property list of the object's entity type is searched case-insensitively before
            // indexing, so a property named MSTERID also matches. An object without the property
            // returns false with val left null.
            if (refRow.GetDataEntityType().Properties.Any(c => c.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase)))
            {
                val = refRow[fieldName];
                return true;
            }

            return false;
        }
        public static object GetRefObjectValue(WarnRowData warnRowData, BaseDataField baseField)
        {
            var refRow = warnRowData[baseField.Key + "_Ref"] as DynamicObject;
            // Returns an empty string, not null, when there is no reference object, so GetRefValue
            // also yields empty text in that case.
            if (refRow == null)
            {
                return string.Empty;
            }
            var displayFieldKey = baseField.SrcDisplayFieldName;
            // SrcDisplayFieldName holds a key, which GetRefPropertyNameByKey maps to the property
            // name used to index the referenced object. An empty mapping gives an empty string,
            // while a null property value comes back as null.
            var displayFieldName = baseField.GetRefPropertyNameByKey(displayFieldKey);
            if (!StringUtils.IsEmpty(displayFieldName))
            {
                return refRow[displayFieldName];
            }
            return string.Empty;
        }

    }
}
