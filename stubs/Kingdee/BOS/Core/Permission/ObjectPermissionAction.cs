// Stand-in for the platform's Kingdee.BOS.Core.Permission.ObjectPermissionAction: a permission item asked for on a form.
namespace Kingdee.BOS.Core.Permission
{
    public class ObjectPermissionAction
    {
        public ObjectPermissionAction()
        {
        }

        public ObjectPermissionAction(string id, string subSystemId, int permissionControl, string invName)
        {
            this.Id = id;
            this.SubSystemId = subSystemId;
            this.PermissionControl = permissionControl;
            this.InvName = invName;
        }

        // The form id.
        public string Id { get; set; }

        public int PermissionControl { get; set; }

        public string SubSystemId { get; set; }

        // The permission item id.
        public string InvName { get; set; }
    }
}
