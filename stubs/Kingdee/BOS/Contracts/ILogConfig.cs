// Stand-in for the platform's Kingdee.BOS.Contracts.ILogConfig, a log's settings.
namespace Kingdee.BOS.Contracts
{
    public interface ILogConfig
    {
        // The class that writes the log, the lowest level it keeps, and the source it is written under.
        string ImplementClass { get; }

        Log.LogLevel LogLevel { get; }

        string Source { get; }
    }
}
