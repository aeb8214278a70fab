// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.DbIdentifierType: the data type of one state's identifier in a tracker row (table, id, cid, audit and invalid flags), stored in the columns {state}_TableId, {state}_Id ... of the tracker table.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    public class DbIdentifierType : DynamicObjectType
    {
        // A value held in its tracker row (columns {state}_TableId ...), not an entity of its own.
        public DbIdentifierType(string name)
            : base(name, null, null, DataEntityTypeFlag.Primitive)
        {
            this.TableIdProperty = this.RegisterSimpleProperty("TableId", typeof(int), 0, false, new SimplePropertyAttribute { Alias = "TableId" });
            this.IdProperty = this.RegisterSimpleProperty("Id", typeof(string), null, false, new SimplePropertyAttribute { Alias = "Id" });
            this.CIdProperty = this.RegisterSimpleProperty("CId", typeof(string), null, false, new SimplePropertyAttribute { Alias = "CId" });
            this.IsAuditProperty = this.RegisterSimpleProperty("IsAudit", typeof(int), 0, false, new SimplePropertyAttribute { Alias = "IsAudit" });
            this.IsInvalidProperty = this.RegisterSimpleProperty("IsInvalid", typeof(int), 0, false, new SimplePropertyAttribute { Alias = "IsInvalid" });
        }

        public DynamicProperty TableIdProperty { get; private set; }

        public DynamicProperty IdProperty { get; private set; }

        public DynamicProperty CIdProperty { get; private set; }

        public DynamicProperty IsAuditProperty { get; private set; }

        public DynamicProperty IsInvalidProperty { get; private set; }
    }
}
