// Stand-in for the platform's Kingdee.BOS.Core.Warn.VariableReaderContianer: the reader of each alert variable.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Reader;

namespace Kingdee.BOS.Core.Warn
{
    public class VariableReaderContianer
    {
        private readonly Dictionary<WarnVariableField, DefaultVariableReader> readers = new Dictionary<WarnVariableField, DefaultVariableReader>();

        public bool IsExistsReader(WarnVariableField field)
        {
            return this.readers.ContainsKey(field);
        }

        public void Add(WarnVariableField field, DefaultVariableReader reader)
        {
            this.readers[field] = reader;
        }

        public bool TryGetReader(WarnVariableField field, out DefaultVariableReader reader)
        {
            return this.readers.TryGetValue(field, out reader);
        }
    }
}
