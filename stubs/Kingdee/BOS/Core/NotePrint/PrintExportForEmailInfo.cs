// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintExportForEmailInfo: what to export from a view to attach to a mail.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintExportForEmailInfo
    {
        public IDynamicFormView View { get; set; }

        public string[] BillIds { get; set; }

        public bool IsExportPdf { get; set; }

        public bool IsExportExcel { get; set; }

        public string ExportFileName { get; set; }

        public string ExportPdfTemplateId { get; set; }

        public string ExportExcelTemplateId { get; set; }

        public ExportFileType ExcelFileType { get; set; }

        public ExportType ExportType { get; set; }
    }
}
