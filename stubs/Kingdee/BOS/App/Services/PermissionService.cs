// Stand-in for the platform's permission engine (Kingdee.BOS.Contracts.IPermissionService): users, organisations and roles from
// T_SEC_USERORG/T_SEC_USERROLEMAP/T_SEC_ROLE; the grant tables are not known here, so a controlled object is refused as for a
// user with no grant, and what depends on grants (admin orgs, joined permissions, data and field rules) is empty. A group tree is the
// group field's table, as no group data rule narrows it.
namespace Kingdee.BOS.App.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.Permission;
    using Kingdee.BOS.Core.Permission.Objects;
    using Kingdee.BOS.WorkflowMember;

    public class PermissionService : IPermissionService
    {
        // The groups of the group field's table (only those of the field's own group id when asked), named in the user's locale.
        public List<GroupTreeNodeInfo> GetGroupTreeNodes(Context ctx, GroupTreeQueryParameter parameter)
        {
            string table = parameter.GroupField.TableName;
            string sql = string.Format("SELECT G.FID, G.FPARENTID, G.FNUMBER, L.FNAME FROM {0} G LEFT JOIN {0}_L L ON L.FID = G.FID AND L.FLOCALEID = @FLOCALEID", table)
                + (parameter.IsFilterGroupID ? " WHERE G.FGROUPID = @FGROUPID" : string.Empty) + " ORDER BY G.FPARENTID, G.FNUMBER";
            var nodes = new List<GroupTreeNodeInfo>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql,
                new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID), new SqlParam("@FGROUPID", KDDbType.String, parameter.GroupField.Id ?? string.Empty)))
            {
                while (reader.Read())
                {
                    nodes.Add(new GroupTreeNodeInfo { Id = Convert.ToInt64(reader[0]), ParentId = Convert.ToInt64(reader[1]), Number = reader[2] as string, Name = reader[3] as string });
                }
            }
            return nodes;
        }

        public List<Organization> GetUserAdminOrg(Context ctx)
        {
            return new List<Organization>();
        }

        public List<long> GetPermissionOrg(Context ctx, BusinessObject businessObject, string permissionItemId)
        {
            return IsControlled(ctx, businessObject.Id, "FPERMISSIONCONTROL") ? new List<long>() : this.GetUserOrg(ctx).Select(o => o.Id).ToList();
        }

        // An object under permission control passes only with a grant, and none is known here.
        public PermissionAuthResult FuncPermissionAuth(Context ctx, BusinessObject businessObject, string permissionItemId)
        {
            bool controlled = IsControlled(ctx, businessObject.Id, "FPERMISSIONCONTROL");
            return new PermissionAuthResult { PermissionAuth = controlled, Passed = !controlled };
        }

        public HashSet<string> IsJoinFuncPermission(Context ctx, List<string> formIds)
        {
            return new HashSet<string>();
        }

        public List<ObjectPermissionAction> GetAllowFuncList(Context ctx, List<ObjectPermissionAction> actions, long orgId)
        {
            return actions.Where(a => !IsControlled(ctx, a.Id, "FPERMISSIONCONTROL")).ToList();
        }

        public List<string> FilterObjectByDataRule(Context ctx, FilterObjectByDataRuleParamenter parameter)
        {
            return new List<string>();
        }

        // No data rule is stored here: no filter.
        public DataRuleFilterObject LoadDataRuleFilter(Context ctx, DataRuleFilterParamenter filterParameter)
        {
            return new DataRuleFilterObject { FilterString = string.Empty };
        }

        public bool IsJoinFieldPermission(Context ctx, BusinessObject businessObject)
        {
            return IsControlled(ctx, businessObject.Id, "FFIELDCONTROL", false);
        }

        public Dictionary<string, List<string>> GetNotAllowFieldList(Context ctx, List<BusinessObject> businessObjects, FieldInv fieldInv)
        {
            return new Dictionary<string, List<string>>();
        }

        public Dictionary<string, List<FieldAuthResult>> GetAllowFieldList(Context ctx, List<BusinessObject> businessObjects, FieldInv fieldInv)
        {
            return businessObjects.Select(o => o.Id).Distinct().ToDictionary(id => id, id => new List<FieldAuthResult>());
        }

        public DataRule GetDataRule(Context ctx, DataRule dataRule)
        {
            return dataRule;
        }

        public List<Organization> GetUserOrg(Context ctx)
        {
            return this.GetUserOrg(ctx, ctx.UserId);
        }

        public List<Organization> GetUserOrg(Context ctx, long userId)
        {
            string sql = "SELECT DISTINCT UO.FORGID, O.FNUMBER, OL.FNAME FROM T_SEC_USERORG UO "
                + "LEFT JOIN T_ORG_ORGANIZATIONS O ON O.FORGID = UO.FORGID "
                + "LEFT JOIN T_ORG_ORGANIZATIONS_L OL ON OL.FORGID = UO.FORGID AND OL.FLOCALEID = @FLOCALEID "
                + "WHERE UO.FUSERID = @FUSERID ORDER BY UO.FORGID";
            var orgs = new List<Organization>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql,
                new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID), new SqlParam("@FUSERID", KDDbType.Int64, userId)))
            {
                while (reader.Read())
                {
                    orgs.Add(new Organization { Id = Convert.ToInt64(reader[0]), Number = reader[1] as string, Name = reader[2] as string });
                }
            }
            return orgs;
        }

        // The roles mapped to the user in any of the user's organisations; the roles of user groups are not known here.
        public List<Role> GetUserRole(Context ctx, bool includeGroupRoles)
        {
            return this.GetUserRoles(ctx, ctx.UserId);
        }

        public List<Role> GetUserRoles(Context ctx, long userId)
        {
            string sql = "SELECT DISTINCT R.FROLEID, R.FNUMBER, RL.FNAME FROM T_SEC_USERORG UO "
                + "INNER JOIN T_SEC_USERROLEMAP M ON M.FENTITYID = UO.FENTITYID "
                + "INNER JOIN T_SEC_ROLE R ON R.FROLEID = M.FROLEID "
                + "LEFT JOIN T_SEC_ROLE_L RL ON RL.FROLEID = R.FROLEID AND RL.FLOCALEID = @FLOCALEID "
                + "WHERE UO.FUSERID = @FUSERID AND R.FFORBIDSTATUS = 'A' ORDER BY R.FROLEID";
            var roles = new List<Role>();
            int lcid = ctx.UserLocale.LCID;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql,
                new SqlParam("@FLOCALEID", KDDbType.Int32, lcid), new SqlParam("@FUSERID", KDDbType.Int64, userId)))
            {
                while (reader.Read())
                {
                    roles.Add(new Role { Id = Convert.ToInt64(reader[0]), Number = reader[1] as string, Name = new LocaleValue(reader[2] as string, lcid) });
                }
            }
            return roles;
        }

        // No user type is granted here beyond the ordinary user.
        public List<UserType> AbtainUserType(Context ctx)
        {
            return new List<UserType> { UserType.NormalUser };
        }

        public List<UserType> GetUserTypes(Context ctx, bool includeAll)
        {
            return this.AbtainUserType(ctx);
        }

        public List<UserMember> GetUserInRole(Context ctx, Role role)
        {
            string sql = "SELECT DISTINCT U.FUSERID, U.FNAME FROM T_SEC_USERORG UO "
                + "INNER JOIN T_SEC_USERROLEMAP M ON M.FENTITYID = UO.FENTITYID "
                + "INNER JOIN T_SEC_USER U ON U.FUSERID = UO.FUSERID "
                + "WHERE M.FROLEID = @FROLEID ORDER BY U.FUSERID";
            var users = new List<UserMember>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FROLEID", KDDbType.Int64, role.Id)))
            {
                while (reader.Read())
                {
                    string id = Convert.ToString(reader[0]);
                    users.Add(new UserMember { Id = id, UserId = id, Name = reader[1] as string });
                }
            }
            return users;
        }

        // Whether the form is under that control; a form with no setting stored counts as controlled (or as the default given).
        internal static bool IsControlled(Context ctx, string formId, string column, bool byDefault = true)
        {
            object value = DBUtils.ExecuteScalar(ctx, "SELECT " + column + " FROM T_SEC_OBJECTTYPEPERMISSION WHERE FOBJECTTYPEID = @FOBJECTTYPEID",
                new SqlParam("@FOBJECTTYPEID", KDDbType.String, formId ?? string.Empty));
            return value == null || value == DBNull.Value ? byDefault : Convert.ToInt32(value) != 0;
        }
    }
}
