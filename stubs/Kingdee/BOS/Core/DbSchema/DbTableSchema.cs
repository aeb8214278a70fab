// Stand-in for the platform's Kingdee.BOS.Core.DbSchema.DbTableSchema: a table's columns, indexes, keys, triggers and constraints as the catalog lists them.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.DbSchema
{
    public class DbTableSchema
    {
        public DbTableSchema(string name)
        {
            this.Name = name;
            this.Columns = new List<DbTableColumn>();
            this.Indexes = new List<DbTableIndex>();
            this.Keys = new List<DbTableKey>();
            this.Triggers = new List<DbTableTrigger>();
            this.Constraints = new List<DbTableConstraint>();
        }

        public string Name { get; set; }

        public List<DbTableColumn> Columns { get; private set; }

        public List<DbTableIndex> Indexes { get; private set; }

        public List<DbTableKey> Keys { get; private set; }

        public List<DbTableTrigger> Triggers { get; private set; }

        public List<DbTableConstraint> Constraints { get; private set; }
    }
}
