// Stand-in for the platform's Kingdee.BOS.Core.Warn.Reader.VariableReaderFactrory: picks the reader of an alert variable.
namespace Kingdee.BOS.Core.Warn.Reader
{
    public class VariableReaderFactrory
    {
        public DefaultVariableReader Create(WarnVariableField field, bool isReport)
        {
            return field == null ? null : new DefaultVariableReader();
        }
    }
}
