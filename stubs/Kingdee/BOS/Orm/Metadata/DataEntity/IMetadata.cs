// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.IMetadata: a named piece of entity metadata.
namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public interface IMetadata
    {
        string Name { get; }
    }
}
