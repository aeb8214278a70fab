// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.ObjectTypePermission: how permissions apply to a form (t_SEC_ObjectTypePermission).
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class ObjectTypePermission : AbstractPreInsertData
    {
        public string PermissionObjectId { get; set; }

        public string ObjecttypeId { get; set; }

        public int PermissionControl { get; set; }

        public string DataRuleFormId { get; set; }

        public string DataRuleTableName { get; set; }

        public int FieldControl { get; set; }

        public bool Visible { get; set; }
    }
}
