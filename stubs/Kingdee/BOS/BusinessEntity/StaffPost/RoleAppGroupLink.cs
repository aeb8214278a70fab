// Stand-in for the platform's Kingdee.BOS.BusinessEntity.StaffPost.RoleAppGroupLink: a role with the application groups it grants.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.StaffPost
{
    public class RoleAppGroupLink
    {
        public long RoleId { get; set; }

        public List<string> AppGroups { get; set; }
    }
}
