// Stand-in for the platform's Kingdee.BOS.Core.DbSchema.DbTableColumn: one column of a table.
namespace Kingdee.BOS.Core.DbSchema
{
    public class DbTableColumn
    {
        public string Name { get; set; }

        public string DataType { get; set; }

        public int Length { get; set; }

        public int Precision { get; set; }

        public int Scale { get; set; }

        public bool Nullable { get; set; }

        public string DefaultValue { get; set; }
    }
}
