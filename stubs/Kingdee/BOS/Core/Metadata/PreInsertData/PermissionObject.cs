// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.PermissionObject: a permission object (T_SEC_PermissionObject) and its items.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class PermissionObject : AbstractPreInsertData
    {
        public List<PermissionItem> items { get; set; } = new List<PermissionItem>();
    }
}
