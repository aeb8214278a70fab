/*
 * Resolves variables bound to base data property fields, whose value lives on the base data object
 * referenced by a controlling base data field rather than in the warning row. Both the value and
 * the display value are the property's display text. The referenced object under the control
 * field's key plus "_Ref" is wrapped as a new row, or its first entry row is used when the source
 * field belongs to an entry. A fresh reader chain from the factory then reads the source field
 * from that row. The nested chain runs one level deeper, and this reader resolves only at level 0,
 * so property lookups never nest further. Other fields go on to the decimal reader.
 */
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// 基础资料属性字段
    /// <remarks>
    ///     基础资料扩展属性
    /// </remarks>
    /// </summary>
    public class BasePropertyFieldVariableValueReader : AbstractVariableValueReader
    {
        private AbstractVariableValueReader _nextReader = null;
        public BasePropertyFieldVariableValueReader() {
            // Builds the decimal, combo and default readers that follow this one.
            this._nextReader = new DecimalVariableValueReader();
        }

        public override AbstractVariableValueReader NextReader
        {
            get
            {
                return this._nextReader;
            }
        }

        /// <summary>
        /// 解析字段显示值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGetDisplay(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            // Level below 1 means only the outermost chain resolves property fields. In a nested
            // chain, at Level 1, a property field makes this return false, and because IsValid has
            // already accepted it, no other reader tries it. The control field must also be a base
            // data field whose "_Ref" column is present.
            if (wsField.FormField is BasePropertyField && this.Level < 1)
            {
                BasePropertyField baseField = wsField.FormField as BasePropertyField;
                if (baseField.ControlField is BaseDataField)
                {
                    BaseDataField baseDataField = baseField.ControlField as BaseDataField;
                    if (warnRowData.IsExistsField(baseDataField.Key + "_Ref"))
                    {
                        val = GetPropertyFieldValue(warnRowData, baseDataField, baseField);
                        return true;
                    }
                }
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 解析字段值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGet(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            // Returns the same display text as TryGetDisplay, so GetValue and GetDisplayValue give
            // identical results for property fields.
            if (wsField.FormField is BasePropertyField && this.Level < 1)
            {
                BasePropertyField baseField = wsField.FormField as BasePropertyField;
                if (baseField.ControlField is BaseDataField)
                {
                    BaseDataField baseDataField = baseField.ControlField as BaseDataField;
                    if (warnRowData.IsExistsField(baseDataField.Key + "_Ref"))
                    {
                        val = GetPropertyFieldValue(warnRowData, baseDataField, baseField);
                        return true;
                    }
                }
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 只读取基础资料字段属性值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public override bool IsValid(WarnRowData warnRowData, WarnVariableField wsField) {
            if (wsField.FormField is BasePropertyField) {
                return true;
            }
            return false;
        }
            
        /// <summary>
        /// 从基础资料主实体或者行获取对应的单行记录集(WarnRowData)
        /// </summary>
        /// <param name="dynamicObject"></param>
        /// <param name="baseField"></param>
        /// <param name="basePropertyField"></param>
        /// <returns></returns>
        public WarnRowData GetBasePropertyFiledEntryRow(DynamicObject dynamicObject, BaseDataField baseField, BasePropertyField basePropertyField) {
            // A null referenced object yields no row, which GetPropertyFieldValue turns into an
            // empty string.
            if (dynamicObject == null) {
                return null;
            }
            Field sourceField = basePropertyField.SourceField;
            if (sourceField != null && sourceField.Entity != null)
            {
                Entity entry = sourceField.Entity;
                // When the source field belongs to an entity whose entry name is a property of the
                // referenced object, the value is read from that entry collection. Otherwise the
                // object itself is wrapped as the row.
                if (DynamicObjectUtils.Contains(dynamicObject, entry.EntryName))
                {
                    DynamicObjectCollection entries = dynamicObject[entry.EntryName] as DynamicObjectCollection;
                    //基础资料属性行只能取第一行数据
                    if (entries.Count > 0)
                    {
                        return new WarnRowDynamicObject(entries[0]);
                    }
                    // An empty entry collection yields no row rather than falling back to the
                    // object itself.
                    return null;
                }
            }
            return new WarnRowDynamicObject(dynamicObject);
        }

        /// <summary>
        /// 获取基础资料属性字段值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="baseField"></param>
        /// <param name="basePropertyField"></param>
        /// <returns></returns>
        public string GetPropertyFieldValue(WarnRowData warnRowData, BaseDataField baseField, BasePropertyField basePropertyField) {
            if (baseField == null) {
                return string.Empty;
            }
            var refRowKey = baseField.Key + "_Ref";
            if (warnRowData.IsExistsField(refRowKey))
            {
                var dynamicObject = warnRowData[refRowKey] as DynamicObject;
                if (basePropertyField.SourceField != null && dynamicObject != null)
                {
                    WarnRowData warnRowData2 = GetBasePropertyFiledEntryRow(dynamicObject, baseField, basePropertyField);
                    // The property field's source field becomes the variable field for the nested
                    // lookup.
                    WarnVariableField wrf2 = new WarnVariableField(basePropertyField.SourceField);
                    if (warnRowData2 != null) {
                        object val = null;
                        // A new chain is created on each call. It inherits this reader's LCID and
                        // runs at Level + 1, so for a property read at level 0 the nested base
                        // property reader sees Level 1 and declines to nest again.
                        var reader = VariableValueReaderFactrory.Create();
                        reader.SetLCID(this.LCID);
                        reader.SetLevel(Level+1);
                        // A failed nested lookup and a null display value both end in an empty
                        // string.
                        if (reader.TryGetDisplayValue(warnRowData2, wrf2,out val) && val != null)
                        {
                            return val.ToString();
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 基础参数：根据Id获取行（实体的字段Key）
        /// <remarks>
        /// 例如：["Name","Number"]
        /// </remarks>
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="baseField"></param>
        /// <param name="filedId"></param>
        /// <returns></returns>
        public string GetRefFielIdValue(WarnRowData warnRowData, BaseDataField baseField, string filedId)
        {
            // A missing reference object gives an empty string. The named property is read only
            // when the name is non-empty and DynamicObjectUtils.Contains finds it on the object,
            // and a null value also gives an empty string.
            var refRow = warnRowData[baseField.Key + "_Ref"] as DynamicObject;
            if (refRow == null)
            {
                return string.Empty;
            }
            if (!StringUtils.IsEmpty(filedId))
            {
                if (DynamicObjectUtils.Contains(refRow, filedId))
                    return (refRow[filedId] ?? "").ToString();
            }
            return string.Empty;
        }
    }
}
