// Stand-in for the platform's Kingdee.BOS.Contracts.Report.IDevReportRuntimeService, a service contract of this library.
namespace Kingdee.BOS.Contracts.Report
{
    public interface IDevReportRuntimeService
    {
    }
}
