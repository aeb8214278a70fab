// Stand-in for the platform's Kingdee.BOS.Core.FormIdConst: the ids of the platform's own forms.
namespace Kingdee.BOS.Core
{
    public static class FormIdConst
    {
        public const string BOS_FuncInterface = "BOS_FuncInterface";

        public const string SEC_FuncPermissionInfo = "SEC_FuncPermissionInfo";

        public const string SEC_PermissionItem = "SEC_PermissionItem";

        public const string SEC_PermissionObject = "SEC_PermissionObject";
    }
}
