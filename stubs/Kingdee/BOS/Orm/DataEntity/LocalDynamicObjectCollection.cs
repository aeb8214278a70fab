// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.LocalDynamicObjectCollection: the rows of an object's texts, one a locale.
namespace Kingdee.BOS.Orm.DataEntity
{
    public class LocalDynamicObjectCollection : DynamicObjectCollection
    {
        public LocalDynamicObjectCollection(Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType itemType, object parent)
            : base(itemType, parent)
        {
        }
    }
}
