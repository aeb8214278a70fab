// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.UserWarnMessageCollection: alert messages grouped by receiving user.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class UserWarnMessageCollection : Dictionary<long, UserWarnMessage>
    {
        public void Add(long userId, WarnMessageItem item)
        {
            UserWarnMessage userMessage;
            if (!this.TryGetValue(userId, out userMessage))
            {
                userMessage = new UserWarnMessage(userId);
                this.Add(userId, userMessage);
            }
            userMessage.GetMessageItems().Add(item);
        }

        public List<string> GetMessageIdList()
        {
            return this.Values.SelectMany(x => x.GetMessageItems()).Select(x => x.Guid).Distinct().ToList();
        }

        public void TryRemoveMesageById(string messageId)
        {
            foreach (UserWarnMessage userMessage in this.Values)
            {
                userMessage.GetMessageItems().RemoveAll(x => x.Guid == messageId);
            }
        }
    }
}
