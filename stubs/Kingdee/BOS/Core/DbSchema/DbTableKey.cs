// Stand-in for the platform's Kingdee.BOS.Core.DbSchema.DbTableKey: a primary or foreign key of a table and its columns.
namespace Kingdee.BOS.Core.DbSchema
{
    public class DbTableKey
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Fields { get; set; }
    }
}
