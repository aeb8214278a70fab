/*
 * Declares start, stop and notify control for a queue processor.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public interface IMQProcessor
    {
        void Start();

        void Stop();

        void Notify();
    }
}
