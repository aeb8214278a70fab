// Stand-in for the platform's Kingdee.BOS.Contracts.Export.IExportService, a service contract of this library.
namespace Kingdee.BOS.Contracts.Export
{
    public interface IExportService
    {
    }
}
