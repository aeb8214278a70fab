// Stand-in for the platform's Kingdee.BOS.WorkflowMember.RoleMember: a participant that is every user of a role.
namespace Kingdee.BOS.WorkflowMember
{
    public class RoleMember : IMember
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string RoleId { get; set; }

        public virtual string ParticipantTypeId
        {
            get { return "Role"; }
        }
    }
}
