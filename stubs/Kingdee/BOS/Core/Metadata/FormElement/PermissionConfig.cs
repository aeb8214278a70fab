// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.PermissionConfig: the permission settings of a form (its permission object, whether it shows in permission lists).
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class PermissionConfig
    {
        // The SEC_PermissionObject record of the form's permission object, once read.
        public DynamicObject PermissionObject { get; set; }

        public bool Visible { get; set; } = true;
    }
}
