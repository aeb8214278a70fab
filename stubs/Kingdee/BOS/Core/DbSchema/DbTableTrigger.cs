// Stand-in for the platform's Kingdee.BOS.Core.DbSchema.DbTableTrigger: a trigger of a table.
namespace Kingdee.BOS.Core.DbSchema
{
    public class DbTableTrigger
    {
        public string Name { get; set; }
    }
}
