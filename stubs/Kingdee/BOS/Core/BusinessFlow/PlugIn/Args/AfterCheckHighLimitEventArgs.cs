// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.AfterCheckHighLimitEventArgs: lets plug-ins overturn the result and message of an excess check.
namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class AfterCheckHighLimitEventArgs : WriteBackRowEventArgs
    {
        public bool IsExcessHighLimit { get; set; }

        public string ErrorMessage { get; set; }
    }
}
