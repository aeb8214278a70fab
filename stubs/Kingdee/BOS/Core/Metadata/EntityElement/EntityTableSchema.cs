// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.EntityTableSchema: the columns of an entity's table as the database has them, and their defaults.
using System.Data;

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class EntityTableSchema
    {
        public EntityTableSchema(DataTable tableSchema, DataTable columnDefault)
        {
            this.TableSchema = tableSchema;
            this.ColumnDefault = columnDefault;
        }

        public DataTable TableSchema { get; private set; }

        public DataTable ColumnDefault { get; private set; }

        // The metadata version the schema was read for.
        public string Version { get; set; }
    }
}
