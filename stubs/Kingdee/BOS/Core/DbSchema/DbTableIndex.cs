// Stand-in for the platform's Kingdee.BOS.Core.DbSchema.DbTableIndex: an index of a table and its columns.
namespace Kingdee.BOS.Core.DbSchema
{
    public class DbTableIndex
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Fields { get; set; }
    }
}
