// Stand-in for the platform's Kingdee.BOS.WorkflowMember.IMember: a participant (user, role, variable ...) that receives work.
namespace Kingdee.BOS.WorkflowMember
{
    public interface IMember
    {
        string Id { get; set; }

        string Name { get; set; }

        string ParticipantTypeId { get; }
    }
}
