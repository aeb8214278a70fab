// Stand-in for the platform's Kingdee.BOS.Core.Metadata.DataSourceSchemaType: where an entity's rows are kept (its Entity.SchemaType as an enum).
namespace Kingdee.BOS.Core.Metadata
{
    public enum DataSourceSchemaType
    {
        Default = 0,
        Document = 1
    }
}
