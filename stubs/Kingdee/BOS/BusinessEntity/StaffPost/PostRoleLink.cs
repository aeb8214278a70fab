// Stand-in for the platform's Kingdee.BOS.BusinessEntity.StaffPost.PostRoleLink: a post with the roles that go with it.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.StaffPost
{
    public class PostRoleLink
    {
        public long PostId { get; set; }

        public string PostName { get; set; }

        public long OrgId { get; set; }

        public string OrgName { get; set; }

        public long PersonId { get; set; }

        public List<RoleInfo> RoleList { get; set; }
    }
}
