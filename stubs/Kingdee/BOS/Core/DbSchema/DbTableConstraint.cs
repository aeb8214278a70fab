// Stand-in for the platform's Kingdee.BOS.Core.DbSchema.DbTableConstraint: a constraint of a table on one column.
namespace Kingdee.BOS.Core.DbSchema
{
    public class DbTableConstraint
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        public string ColName { get; set; }
    }
}
