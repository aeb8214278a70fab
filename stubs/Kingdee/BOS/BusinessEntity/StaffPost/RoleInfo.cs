// Stand-in for the platform's Kingdee.BOS.BusinessEntity.StaffPost.RoleInfo: a role held in an organisation; two are the same when role and organisation match.
namespace Kingdee.BOS.BusinessEntity.StaffPost
{
    public class RoleInfo
    {
        public long RoleId { get; set; }

        public string RoleName { get; set; }

        public long OrgId { get; set; }

        public string OrgName { get; set; }

        public override bool Equals(object obj)
        {
            RoleInfo other = obj as RoleInfo;
            return other != null && other.RoleId == this.RoleId && other.OrgId == this.OrgId;
        }

        public override int GetHashCode()
        {
            return this.RoleId.GetHashCode() ^ this.OrgId.GetHashCode();
        }
    }
}
