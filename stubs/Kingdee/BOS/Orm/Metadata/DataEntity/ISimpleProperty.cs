// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.ISimpleProperty: a property holding a plain value.
namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public interface ISimpleProperty : IDataEntityProperty
    {
    }
}
