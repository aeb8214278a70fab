// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.ICollectionProperty: a property holding a collection of entities.
namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public interface ICollectionProperty : IDataEntityProperty
    {
        IDataEntityType CollectionItemPropertyType { get; }
    }
}
