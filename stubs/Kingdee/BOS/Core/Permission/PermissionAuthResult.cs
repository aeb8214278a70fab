// Stand-in for the platform's Kingdee.BOS.Core.Permission.PermissionAuthResult: the answer to a function permission check.
namespace Kingdee.BOS.Core.Permission
{
    public class PermissionAuthResult
    {
        // Whether the object is under permission control at all.
        public bool PermissionAuth { get; set; }

        // Whether the user holds the permission.
        public bool Passed { get; set; }
    }
}
