// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMessageMembers: the receivers set on an alert plan.
using System.Collections.Generic;
using Kingdee.BOS.WorkflowMember;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMessageMembers
    {
        public WarnMessageMembers()
        {
            this.Receivers = new List<IMember>();
        }

        public List<IMember> Receivers { get; set; }
    }
}
