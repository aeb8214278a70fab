// Stand-in for the platform's Kingdee.BOS.Contracts.IPermissionService, a contract that no class of this library implements.
using System.Collections.Generic;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;

namespace Kingdee.BOS.Contracts
{
    public interface IPermissionService
    {
        // The groups of a form's group tree that the user may see.
        List<GroupTreeNodeInfo> GetGroupTreeNodes(Context ctx, GroupTreeQueryParameter parameter);

        // The organisations a sub-administrator manages.
        List<Organization> GetUserAdminOrg(Context ctx);

        // The ids of the organisations where the user holds that permission item on the object.
        List<long> GetPermissionOrg(Context ctx, BusinessObject businessObject, string permissionItemId);

        PermissionAuthResult FuncPermissionAuth(Context ctx, BusinessObject businessObject, string permissionItemId);

        // Those of the forms whose permission is joined with other functions' permissions.
        HashSet<string> IsJoinFuncPermission(Context ctx, List<string> formIds);

        // Those of the asked actions the user may do (in the organisation given, -99 any).
        List<ObjectPermissionAction> GetAllowFuncList(Context ctx, List<ObjectPermissionAction> actions, long orgId);

        // The ids, of those asked, of the bills that pass the data rule.
        List<string> FilterObjectByDataRule(Context ctx, FilterObjectByDataRuleParamenter parameter);

        DataRuleFilterObject LoadDataRuleFilter(Context ctx, DataRuleFilterParamenter filterParameter);

        // Field permissions: whether the form takes part, and the fields each object hides or shows.
        List<Role> GetUserRoles(Context ctx, long userId);

        bool IsJoinFieldPermission(Context ctx, Core.Permission.BusinessObject businessObject);

        System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> GetNotAllowFieldList(Context ctx, System.Collections.Generic.List<Core.Permission.BusinessObject> businessObjects, Core.Permission.FieldInv fieldInv);

        System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Core.Permission.FieldAuthResult>> GetAllowFieldList(Context ctx, System.Collections.Generic.List<Core.Permission.BusinessObject> businessObjects, Core.Permission.FieldInv fieldInv);

        // The stored rule with its filter filled in.
        DataRule GetDataRule(Context ctx, DataRule dataRule);

        List<Organization> GetUserOrg(Context ctx);

        // The roles of the context's user (with those of the user's groups when asked).
        List<Role> GetUserRole(Context ctx, bool includeGroupRoles);

        List<Organization> GetUserOrg(Context ctx, long userId);

        List<UserType> AbtainUserType(Context ctx);

        List<UserType> GetUserTypes(Context ctx, bool includeAll);

        // The users the role holds.
        List<Kingdee.BOS.WorkflowMember.UserMember> GetUserInRole(Context ctx, Role role);
    }
}
