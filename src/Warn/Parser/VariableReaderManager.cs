/*
 * Builds containers of variable readers for warning variable fields, through one shared instance
 * created by the static constructor. CreateContianer asks a factory for a reader for each field,
 * drops fields for which none is made, and keeps only the first reader added for a field.
 */
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Reader;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public class VariableReaderManager
    {

        public static VariableReaderManager Instance { get; set; }

        static VariableReaderManager()
        {
            Instance = new VariableReaderManager();
        }


        public VariableReaderContianer CreateContianer(List<WarnVariableField> wvFields, bool isReport)
        {
            var variableReaderContianer = new VariableReaderContianer();
            var warnVariableReaderFactrory = new VariableReaderFactrory();
            foreach (var warnVariableField in wvFields)
            {
                var reader = warnVariableReaderFactrory.Create(warnVariableField, isReport);
                if (reader != null)
                {
                    // Outside reports a DefaultVariableReader is dropped; in reports every
                    // non-null reader is kept.
                    if ((!isReport && reader is DefaultVariableReader) == false || isReport)
                    {
                        if (!variableReaderContianer.IsExistsReader(warnVariableField))
                        {
                            variableReaderContianer.Add(warnVariableField, reader);
                        }
                    }
                }
            }
            return variableReaderContianer;
        }
    }
}
