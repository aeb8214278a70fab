// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.PermissionObject_L: a permission object's name in one locale, and its items.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class PermissionObject_L : AbstractPreInsertData_L
    {
        public string PkId { get; set; }

        public List<PermissionItem> items { get; set; } = new List<PermissionItem>();
    }
}
