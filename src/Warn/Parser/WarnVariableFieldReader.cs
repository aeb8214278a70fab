/*
 * Builds the variable values for one warn row by merging values supplied by the caller with
 * display values read from the row. The constructor wraps the supplied name/value pairs once. Each
 * Get method copies them into a new dictionary, so every row starts from the same base. It then
 * fills in each configured field not already present through VariableValueReader. Calling SetLCID
 * before the Get methods fixes the language handed to that reader; otherwise the reader keeps its
 * own default.
 */
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 预警变量字段读取器
    /// </summary>
    public class WarnVariableFieldReader
    {
        public List<WarnVariableField> FieldList { get; private set; }
        /// <summary>
        /// Caller-supplied values keyed by variable name; they take precedence over row values, and
        /// the Get methods copy this dictionary instead of changing it.
        /// </summary>
        private Dictionary<string, WarnVariableFieldValue> _customVariableValues;
        public WarnVariableFieldReader(List<WarnVariableField> fieldList, Dictionary<string, object> variableValues = null)
        {
            // A null argument becomes an empty dictionary so the Get methods can copy it without a
            // null check.
            if (variableValues == null)
            {
                _customVariableValues = new Dictionary<string, WarnVariableFieldValue>();
            }
            else
            {
                _customVariableValues = GetWarnVariableFieldValues(variableValues);
            }
            FieldList = fieldList;
        }

        /// <summary>
        /// Null until SetLCID is called; calling SetLCID with no argument stores 2052.
        /// </summary>
        int? _lcid;
        /// <summary>
        /// 设置语言id
        /// </summary>
        /// <param name="lcid">默认简体中文</param>
        public void SetLCID(int lcid = 2052)
        {
            _lcid = lcid;
        }

        /// <summary>
        /// 获取预警行变量字段的值
        /// </summary>
        /// <param name="rowData"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetWarnRowDataVariableValues(WarnRowData rowData)
        {
            // Starts from the preset raw values, e.g. presets {A: 1} with fields A and B give A =
            // 1 from the preset and B from the row.
            Dictionary<string, object> variableValues = _customVariableValues.ToDictionary(c => c.Key, c => c.Value.Value);
            VariableValueReader reader = new VariableValueReader();
            if (_lcid.HasValue)
                reader.SetLCID(_lcid.Value);


            // A field whose name is already present is skipped, whether it was preset or filled by
            // an earlier field of the same name, so the first value wins.
            foreach (WarnVariableField filed in FieldList)
            {
                //忽略前台已传的变量值
                if (variableValues.ContainsKey(filed.Field))
                    continue;
                object displayValue = null;

                // When the reader produces no value, the field is left out of the result instead
                // of being set to null.
                bool isGetValue = reader.TryGetDisplayValue(rowData, filed, out displayValue);
                if (isGetValue)
                {
                    variableValues[filed.Field] = displayValue;
                }
            }
            return variableValues;
        }

        /// <summary>
        /// 获取预警行变量字段的值
        /// </summary>
        /// <param name="rowData"></param>
        /// <returns></returns>
        public Dictionary<string, WarnVariableFieldValue> GetWarnRowDataValues(WarnRowData rowData)
        {
            // Same merge as GetWarnRowDataVariableValues, but keeps the WarnVariableFieldValue
            // wrappers so callers also get the field definition; preset entries carry a field
            // built from their name alone.
            var variableValues = _customVariableValues.ToDictionary(c => c.Key, c => c.Value);
            VariableValueReader reader = new VariableValueReader();
            if (_lcid.HasValue) reader.SetLCID(_lcid.Value);

            foreach (WarnVariableField filed in FieldList)
            {
                //忽略前台已传的变量值
                if (variableValues.ContainsKey(filed.Field))
                    continue;
                object displayValue = null;
                bool isGetValue = reader.TryGetDisplayValue(rowData, filed, out displayValue);
                if (isGetValue)
                {
                    variableValues[filed.Field] = new WarnVariableFieldValue(filed, displayValue);
                }
            }
            return variableValues;
        }

        /// <summary>
        /// 获取变量值字典
        /// </summary>
        /// <param name="fieldValues"></param>
        /// <returns></returns>
        public Dictionary<string, WarnVariableFieldValue> GetWarnVariableFieldValues(Dictionary<string, object> fieldValues)
        {
            // ToDictionary with no comparer uses default case-sensitive key comparison whatever
            // comparer the source dictionary had; each value gets a WarnVariableField built from
            // its key only.
            return fieldValues.ToDictionary(c => c.Key, c =>new WarnVariableFieldValue(new WarnVariableField(c.Key),c.Value) );
        }
    }
}
