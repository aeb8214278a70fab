/*
 * Groups warning rows by user id, keeping one UserMemberWarnData per user in a public dictionary.
 */
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.WorkflowMember;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public class UserMemberWarnDataDictionary
    {
        public Dictionary<long, UserMemberWarnData> dicUserlist = new Dictionary<long, UserMemberWarnData>();
        /// <summary>
        /// The first call for a user id creates the entry and stores its member; later calls for
        /// that id only append the row and ignore the member passed.
        /// </summary>
        public void Add(long userId, UserMember userMember, WarnRowData warnRowData)
        {
            UserMemberWarnData userMemberWarnData = null;
            if (!dicUserlist.ContainsKey(userId))
            {
                userMemberWarnData = new UserMemberWarnData(userId);
                userMemberWarnData.UserMember = userMember;
                this.dicUserlist[userId] = userMemberWarnData;
            }
            else
            {
                userMemberWarnData = dicUserlist[userId];
            }
            userMemberWarnData.WarnDatas.Add(warnRowData);
        }


        /// <summary>
        /// Returns a new list of the entries, so changing the list leaves the dictionary as it is.
        /// </summary>
        public List<UserMemberWarnData> GetValues()
        {
            return this.dicUserlist.Values.ToList();
        }
    }
}
