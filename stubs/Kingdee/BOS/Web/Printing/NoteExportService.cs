// Stand-in for the web layer's Kingdee.BOS.Web.Printing.NoteExportService (assembly Kingdee.BOS.Web, resolved here by the host):
// the web client's note-print engine is not here, so no bill is exported to a file and the call is refused.
using System;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Web.Printing
{
    public class NoteExportService
    {
        public string[] GetExportFilesWithFileName(IDynamicFormView view, string[] ids, string[] templateIds, int fileType, int exportType, string exportFileName)
        {
            throw new NotSupportedException("stand-in: NoteExportService.GetExportFilesWithFileName (the web layer is not here)");
        }
    }
}
