// Stand-in for the platform's Kingdee.BOS.BusinessEntity.StaffPost.UserRoleLink: a user with the roles the user holds.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.StaffPost
{
    public class UserRoleLink
    {
        public long Userid { get; set; }

        public string Username { get; set; }

        public long PersonId { get; set; }

        public List<RoleInfo> RoleList { get; set; }
    }
}
