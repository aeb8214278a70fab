// Stand-in for the platform's Kingdee.BOS.WorkflowMember.UserMember: a participant that is one user.
namespace Kingdee.BOS.WorkflowMember
{
    public class UserMember : IMember
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string UserId { get; set; }

        public virtual string ParticipantTypeId
        {
            get { return "User"; }
        }
    }
}
