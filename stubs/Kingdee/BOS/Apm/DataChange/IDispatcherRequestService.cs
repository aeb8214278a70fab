// Stand-in for the platform's Kingdee.BOS.Apm.DataChange.IDispatcherRequestService: sends data change requests to the monitoring server.
using System.Collections.Generic;

namespace Kingdee.BOS.Apm.DataChange
{
    public interface IDispatcherRequestService
    {
        void SendAsync(List<IDispatcherRequest> requests);
    }
}
