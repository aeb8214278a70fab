// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.UserLink: the posts, staff, departments and operators a user is linked to.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class UserLink
    {
        public long UserId { get; set; }

        public bool IsAssignedPosition { get; set; }

        public List<long> MyPosts { get; set; } = new List<long>();

        public List<long> MyEmployees { get; set; } = new List<long>();

        public List<long> MyDepts { get; set; } = new List<long>();

        public List<long> MyOperators { get; set; } = new List<long>();
    }
}
