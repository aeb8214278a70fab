// Stand-in for the platform's Kingdee.BOS.Apm.DataChange.IDispatcherRequest: a request for the monitoring server.
namespace Kingdee.BOS.Apm.DataChange
{
    public interface IDispatcherRequest
    {
    }
}
