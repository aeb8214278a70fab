// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.UserWarnMessage: the alert messages of one user.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class UserWarnMessage
    {
        private readonly List<WarnMessageItem> items = new List<WarnMessageItem>();

        public UserWarnMessage(long userId)
        {
            this.UserId = userId;
        }

        public long UserId { get; set; }

        public List<WarnMsgItemGroupInfo> WarnMessageGroups { get; set; }

        public List<WarnMessageItem> GetMessageItems()
        {
            return this.items;
        }
    }
}
