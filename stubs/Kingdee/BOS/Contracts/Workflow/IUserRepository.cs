// Stand-in for the platform's Kingdee.BOS.Contracts.Workflow.IUserRepository: the users that workflow members (users, roles, groups, variables) stand for.
using System.Collections.Generic;
using Kingdee.BOS.WorkflowMember;

namespace Kingdee.BOS.Contracts.Workflow
{
    public interface IUserRepository
    {
        List<UserMember> GetUserList(Context ctx, List<IMember> members);

        List<UserMember> GetUserListUnLimit(Context ctx, List<IMember> members);
    }
}
