/*
 * Holds one user's id, that user's member object and the warning rows gathered for the user; the
 * row list starts empty.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.WorkflowMember;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public class UserMemberWarnData
    {

        public UserMemberWarnData(long userId)
        {
            this.UserId = userId;
            this.WarnDatas = new List<WarnRowData>();
        }

        public long UserId { get; set; }

        public UserMember UserMember { get; set; }

        public List<WarnRowData> WarnDatas { get; set; }


    }
}
