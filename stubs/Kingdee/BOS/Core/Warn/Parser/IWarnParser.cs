// Stand-in for the platform's Kingdee.BOS.Core.Warn.Parser.IWarnParser: marks a class that runs alert plans.
namespace Kingdee.BOS.Core.Warn.Parser
{
    public interface IWarnParser
    {
    }
}
