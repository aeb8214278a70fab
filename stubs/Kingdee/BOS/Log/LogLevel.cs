// Stand-in for the platform's Kingdee.BOS.Log.LogLevel: how grave a logged event is.
namespace Kingdee.BOS.Log
{
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
        Fatal = 4
    }
}
