// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.BeforeProcessWarnMessageEventArgs: what alert message plug-ins get before alert messages are processed.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class BeforeProcessWarnMessageEventArgs
    {
        public BeforeProcessWarnMessageEventArgs()
        {
            this.PermissionItemId = string.Empty;
            this.PermissionCheckFailedMessage = string.Empty;
        }

        public string PermissionItemId { get; set; }

        public string PermissionCheckFailedMessage { get; set; }
    }
}
