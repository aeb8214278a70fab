// Stand-in for the platform's Kingdee.BOS.LogPlatform.RunResult: the outcome of one scheduled run.
namespace Kingdee.BOS.LogPlatform
{
    public enum RunResult
    {
        Succeed,
        Error
    }
}
