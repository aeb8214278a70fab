// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.DynamicMetadata: the named base of the ORM's dynamic metadata (properties).
namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public abstract class DynamicMetadata
    {
        public string Name { get; protected set; }
    }
}
