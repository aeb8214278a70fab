// Stand-in for the platform's Kingdee.BOS.Core.Permission.BusinessObject: the business object (form) a permission is asked for.
namespace Kingdee.BOS.Core.Permission
{
    public class BusinessObject
    {
        public BusinessObject()
        {
        }

        // The organisation the permission is asked in.
        public BusinessObject(long orgId)
        {
            this.OrgId = orgId;
        }

        // The form id.
        public string Id { get; set; }

        public long OrgId { get; set; }

        public string pkId { get; set; }

        public int PermissionControl { get; set; }

        public string SubSystemId { get; set; }

        public long UserId { get; set; }

        // The organisation each organisation field of the object holds, by the field's key.
        public System.Collections.Generic.Dictionary<string, long> OrgFieldAndValue { get; set; } = new System.Collections.Generic.Dictionary<string, long>();
    }
}
