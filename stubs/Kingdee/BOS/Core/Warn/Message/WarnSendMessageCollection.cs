// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnSendMessageCollection: the saved message ids of each alert item, by user.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnSendMessageCollection : Dictionary<WarnMessageItem, WarnUserMsgIdDictionary>
    {
        private readonly Dictionary<WarnMessageItem, Dictionary<long, List<long>>> lightAppMessages = new Dictionary<WarnMessageItem, Dictionary<long, List<long>>>();

        public void AddLightAppWarnMessage(WarnMessageItem item, long userId, long lightAppMessageId)
        {
            Dictionary<long, List<long>> users;
            if (!this.lightAppMessages.TryGetValue(item, out users))
            {
                users = new Dictionary<long, List<long>>();
                this.lightAppMessages.Add(item, users);
            }
            List<long> ids;
            if (!users.TryGetValue(userId, out ids))
            {
                ids = new List<long>();
                users.Add(userId, ids);
            }
            ids.Add(lightAppMessageId);
        }

        public List<long> GetAllWarnUserMsgUserIds()
        {
            return this.Values.SelectMany(x => x.Keys).ToList();
        }

        public void AddWarnMessage(WarnMessageItem item, long userId, string messageId)
        {
            WarnUserMsgIdDictionary users = this.GetWarnUserMsgIdDictionary(item);
            UserMsgIdCollection<string> ids;
            if (!users.TryGetValue(userId, out ids))
            {
                ids = new UserMsgIdCollection<string>();
                users.Add(userId, ids);
            }
            ids.Add(messageId);
        }

        public WarnUserMsgIdDictionary GetWarnUserMsgIdDictionary(WarnMessageItem item)
        {
            WarnUserMsgIdDictionary users;
            if (!this.TryGetValue(item, out users))
            {
                users = new WarnUserMsgIdDictionary();
                this.Add(item, users);
            }
            return users;
        }

        public bool TryGetWarnUserMsgId(WarnMessageItem item, long userId, out string messageId)
        {
            WarnUserMsgIdDictionary users;
            UserMsgIdCollection<string> ids;
            if (this.TryGetValue(item, out users) && users.TryGetValue(userId, out ids) && ids.Count > 0)
            {
                messageId = ids[0];
                return true;
            }
            messageId = null;
            return false;
        }
    }
}
