using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public partial class MessageVariableContianer
    {
        /// <summary>
        /// The raw value a variable selects from a row; null when the row has no such column.
        /// </summary>
        public object GetValueFromRowData(WarnRowData rowData, WarnVariableField veriableField)
        {
            return rowData == null ? null : rowData.Get(veriableField.SelectFieldName);
        }

        /// <summary>
        /// 解析方案单行变量
        /// </summary>
        public virtual object GetSolutionVariableValueFromRowData(WarnRowData rowData, WarnVariableField veriableField, string key)
        {
            return GetValueFromRowData(rowData, veriableField);
        }
    }
}
