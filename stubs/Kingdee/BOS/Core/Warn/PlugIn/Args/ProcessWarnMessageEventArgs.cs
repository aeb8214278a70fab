// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.ProcessWarnMessageEventArgs: what alert message plug-ins get to process messages.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class ProcessWarnMessageEventArgs
    {
        public ProcessWarnMessageEventArgs(string[] keyValues, IOperationResult result)
        {
            this.KeyValues = keyValues;
            this.Result = result;
        }

        public string[] KeyValues { get; private set; }

        public IOperationResult Result { get; private set; }

        public bool IsProcessByPlugin { get; set; }
    }
}
