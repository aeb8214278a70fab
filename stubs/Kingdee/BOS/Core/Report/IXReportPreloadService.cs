// Stand-in for the platform's Kingdee.BOS.Core.Report.IXReportPreloadService: the web service of the report server that warms it up.
using System.ServiceModel;

namespace Kingdee.BOS.Core.Report
{
    [ServiceContract]
    public interface IXReportPreloadService
    {
        [OperationContract]
        void Proload();
    }
}
