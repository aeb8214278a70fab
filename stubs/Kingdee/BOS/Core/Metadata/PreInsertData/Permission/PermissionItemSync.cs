// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.Permission.PermissionItemSync: the permission items a form's derived forms add to permission objects.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.Permission
{
    public class PermissionItemSync : AbstractPreInsertData
    {
        public string BaseObjectTypeId { get; set; }

        public List<PermissionObject> PermissionObjects { get; set; } = new List<PermissionObject>();

        // The permission object of that id, added when missing.
        public void TryGetPermissionObject(string permissionObjectId, ref PermissionObject permissionObject)
        {
            permissionObject = this.PermissionObjects.Find(p => string.Equals(p.Id, permissionObjectId, StringComparison.OrdinalIgnoreCase));
            if (permissionObject == null)
            {
                permissionObject = new PermissionObject { Id = permissionObjectId };
                this.PermissionObjects.Add(permissionObject);
            }
        }
    }
}
