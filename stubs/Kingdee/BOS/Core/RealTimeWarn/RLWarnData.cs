// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.RLWarnData: the business data a real-time alert checks.
namespace Kingdee.BOS.Core.RealTimeWarn
{
    public abstract class RLWarnData
    {
        public abstract object Row { get; }

        public abstract bool TryGetValue(string key, out object value);
    }
}
