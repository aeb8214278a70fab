// Stand-in for the platform's Kingdee.BOS.Core.InputOutput.ImportDataFromTempTableEventArg: one page of rows staged in a temporary table, to import into a form.
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.InputOutput
{
    public class ImportDataFromTempTableEventArg
    {
        // The form imported into, and the temporary table's form.
        public BusinessInfo Meta { get; set; }

        public BusinessInfo TempMeta { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public bool IsBatch { get; set; }

        // The class run before the import, by its assembly-qualified name.
        public string BeforeImportPlugIn { get; set; }
    }
}
