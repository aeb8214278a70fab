// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.IComplexProperty: a property holding one entity of another type.
namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public interface IComplexProperty : IDataEntityProperty
    {
        IDataEntityType ComplexPropertyType { get; }
    }
}
