// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.DataEntityTypeFlag: what kind of type a data entity type is.
namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public enum DataEntityTypeFlag
    {
        Class = 0,
        Primitive = 1,
        Interface = 2,
        Abstract = 3,
        Sealed = 4
    }
}
