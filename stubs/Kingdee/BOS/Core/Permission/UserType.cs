// Stand-in for the platform's Kingdee.BOS.Core.Permission.UserType: the kinds of user the permission service tells apart.
namespace Kingdee.BOS.Core.Permission
{
    public enum UserType
    {
        NormalUser = 0,
        Super = 1,
        SuperAdminUser = Super,
        SuperAdministrator = Super,
        AdminUser = 2,
        SubAdministrator = AdminUser,
        System = 3
    }
}
