// Stand-in for the platform's Kingdee.BOS.Apm.ApmServiceHelper: the way to the performance and data monitoring server. Monitoring is off here (no such server), so requests are dropped.
using System.Collections.Generic;
using Kingdee.BOS.Apm.DataChange;

namespace Kingdee.BOS.Apm
{
    public static class ApmServiceHelper
    {
        public static IDispatcherRequestService GetRequestServiceInst()
        {
            return new OffRequestService();
        }

        private class OffRequestService : IDispatcherRequestService
        {
            public void SendAsync(List<IDispatcherRequest> requests)
            {
            }
        }
    }
}
