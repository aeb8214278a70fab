// Stand-in for the platform's Kingdee.BOS.Core.Warn.Reader.VariableReaderUtils: reads a variable's shown value through its reader.
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.Reader
{
    public static class VariableReaderUtils
    {
        public static bool TryGetDisplayValue(VariableReaderContianer contianer, WarnRowData rowData, WarnVariableField field, out object value)
        {
            DefaultVariableReader reader;
            if (contianer != null && field != null && contianer.TryGetReader(field, out reader))
            {
                return reader.TryGetDisplayValue(rowData, field, out value);
            }
            value = null;
            return false;
        }
    }
}
