// Stand-in for the platform's workflow user repository (Kingdee.BOS.Contracts.Workflow.IUserRepository): the users that user and
// role members stand for, read from T_SEC_USER and the user-organisation-role tables; other members (groups, variables) need the
// workflow engine, which is not reachable here, and stand for no user.
namespace Kingdee.BOS.App.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Contracts.Workflow;
    using Kingdee.BOS.WorkflowMember;

    public class UserRepository : IUserRepository
    {
        // Forbidden users left out.
        public List<UserMember> GetUserList(Context ctx, List<IMember> members)
        {
            return Resolve(ctx, members, true);
        }

        public List<UserMember> GetUserListUnLimit(Context ctx, List<IMember> members)
        {
            return Resolve(ctx, members, false);
        }

        private static List<UserMember> Resolve(Context ctx, List<IMember> members, bool enabledOnly)
        {
            var users = new List<UserMember>();
            var seen = new HashSet<long>();
            string status = enabledOnly ? " AND U.FFORBIDSTATUS = 'A'" : string.Empty;
            foreach (IMember member in members ?? new List<IMember>())
            {
                string sql;
                string id;
                var user = member as UserMember;
                var role = member as RoleMember;
                if (user != null)
                {
                    sql = "SELECT U.FUSERID, U.FNAME FROM T_SEC_USER U WHERE U.FUSERID = @FID" + status;
                    id = string.IsNullOrWhiteSpace(user.UserId) ? user.Id : user.UserId;
                }
                else if (role != null)
                {
                    sql = "SELECT DISTINCT U.FUSERID, U.FNAME FROM T_SEC_USERORG UO INNER JOIN T_SEC_USERROLEMAP M ON M.FENTITYID = UO.FENTITYID "
                        + "INNER JOIN T_SEC_USER U ON U.FUSERID = UO.FUSERID WHERE M.FROLEID = @FID" + status + " ORDER BY U.FUSERID";
                    id = string.IsNullOrWhiteSpace(role.RoleId) ? role.Id : role.RoleId;
                }
                else
                {
                    continue;
                }
                long key;
                if (!long.TryParse(id, out key))
                {
                    continue;
                }
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FID", KDDbType.Int64, key)))
                {
                    while (reader.Read())
                    {
                        long userId = Convert.ToInt64(reader[0]);
                        if (seen.Add(userId))
                        {
                            users.Add(new UserMember { Id = userId.ToString(), UserId = userId.ToString(), Name = reader[1] as string });
                        }
                    }
                }
            }
            return users;
        }
    }
}
