// Stand-in for the platform's Kingdee.BOS.Contracts.ExcelPrint.IExcelPrintService, a service contract of this library.
namespace Kingdee.BOS.Contracts.ExcelPrint
{
    public interface IExcelPrintService
    {
    }
}
