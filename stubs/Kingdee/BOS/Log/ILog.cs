// Stand-in for the platform's Kingdee.BOS.Log.ILog: a log a job writes its progress to.
namespace Kingdee.BOS.Log
{
    public interface ILog
    {
        void Info(string message);
    }
}
