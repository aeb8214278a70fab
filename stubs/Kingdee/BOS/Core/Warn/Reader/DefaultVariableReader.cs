// Stand-in for the platform's Kingdee.BOS.Core.Warn.Reader.DefaultVariableReader: reads a variable's value from the row column it selects.
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.Reader
{
    public class DefaultVariableReader
    {
        public virtual bool TryGetDisplayValue(WarnRowData rowData, WarnVariableField field, out object value)
        {
            if (rowData != null && field != null && rowData.IsExistsField(field.SelectFieldName))
            {
                value = rowData[field.SelectFieldName];
                return true;
            }
            value = null;
            return false;
        }
    }
}
