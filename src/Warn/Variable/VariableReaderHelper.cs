/*
 * Static shortcuts for reading a variable's value from a warning row, as an object or as text. The
 * value is read through a reader chain, directly by the variable's select field name, or by a
 * query select field's name. Each string form turns null into an empty string.
 */
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// 变量读取器帮助类
    /// </summary>
    public class VariableReaderHelper
    {
        /// <summary>
        /// 通过变量提取器提取变量值
        /// </summary>
        /// <param name="variableValueReader"></param>
        /// <param name="wvField"></param>
        /// <param name="rowData"></param>
        /// <returns></returns>
        public static string GetValueString(IVariableValueReader variableValueReader, WarnVariableField wvField, WarnRowData rowData) {
            object obj = GetValue(variableValueReader, wvField, rowData);
            if (obj == null)
            {
                return string.Empty;
            }
            return obj.ToString();
        } 
        public static object GetValue(IVariableValueReader variableValueReader, WarnVariableField wvField, WarnRowData rowData) {
            object val = null;
            // The success flag is dropped. On failure the value is whatever the reader left in
            // val, which is null for readers built on AbstractVariableValueReader.
            variableValueReader.TryGetValue(rowData, wvField, out val);
            return val;
        }
        /// <summary>
        /// 从记录集中提取字段值
        /// </summary>
        /// <param name="wvField"></param>
        /// <param name="rowData"></param>
        /// <returns></returns>
        public static object GetValue(WarnVariableField wvField, WarnRowData rowData) {
            // Indexes the row directly, with no IsExistsField check and no reader.
            return rowData[wvField.SelectFieldName];
        }
        public static string GetValueString(WarnVariableField wvField, WarnRowData rowData) {
            object obj = GetValue(wvField, rowData);
            if (obj == null)
            {
                return string.Empty;
            }
            return obj.ToString();
        }


        public static object GetValue(Kingdee.BOS.Core.Metadata.QueryElement.SelectField selectField, WarnRowData rowData) {
            if (selectField == null)
            {
                return null;
            }
            // A null select field or a column missing from the row gives null, so callers cannot
            // tell a stored null from a missing column.
            if (rowData.IsExistsField(selectField.FieldName))
            {
                return rowData[selectField.FieldName];
            }
            return null;
        }
        /// <summary>
        /// Unlike GetValue, this tells a missing column apart from a stored null. The success flag
        /// is returned boxed as object.
        /// </summary>
        public static object TryGetValue(Kingdee.BOS.Core.Metadata.QueryElement.SelectField selectField, WarnRowData rowData,out object obj) {
             obj = null;
            if (selectField == null)
            {
                return false;
            }
            if (rowData.IsExistsField(selectField.FieldName))
            {
                obj = rowData[selectField.FieldName];
                return true;
            }
            return false;
        }
        public static string GetValueString(Kingdee.BOS.Core.Metadata.QueryElement.SelectField selectField, WarnRowData rowData) {
            object obj = GetValue(selectField, rowData);
            if (obj == null)
            {
                return string.Empty;
            }
            return obj.ToString();
        }
    }
}
