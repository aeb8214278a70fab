// Stand-in for the platform's Kingdee.BOS.Core.DbSchema.DbTableColumnSchema: a table's columns as the catalog lists them.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.DbSchema
{
    public class DbTableColumnSchema
    {
        public DbTableColumnSchema(string name)
        {
            this.Name = name;
            this.Columns = new List<DbTableColumn>();
        }

        public string Name { get; set; }

        public List<DbTableColumn> Columns { get; private set; }
    }
}
