/*
 * Ends the reader chain by accepting every field. The display value comes from the first column
 * that exists among the select field name, the form field's FieldName and its PropertyName. The
 * raw value uses only the select field name.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// 默认值读取器
    /// </summary>
    public class DefaultVariableValueReader : AbstractVariableValueReader
    {
        protected override bool TryGetDisplay(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            if (warnRowData.IsExistsField(wsField.SelectFieldName)) {
                val = warnRowData[wsField.SelectFieldName];
                return true;
            }
            else {
                Field field = wsField.FormField;
                if (field != null) {
                    if (warnRowData.IsExistsField(field.FieldName)) {
                        val = warnRowData[field.FieldName];
                        return true;
                    }
                    else if (warnRowData.IsExistsField(field.PropertyName)) {
                        val = warnRowData[field.PropertyName];
                        return true;
                    }
                }
            }
            val = null;
            return false;
        }
         
        /// <summary>
        /// Always true, so any field that no earlier reader claimed is handled here.
        /// </summary>
        public override bool IsValid(WarnRowData warnRowData, WarnVariableField wsField) {
            return true;
        }
            
    }
}
