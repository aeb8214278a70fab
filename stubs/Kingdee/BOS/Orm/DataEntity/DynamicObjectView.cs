// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DynamicObjectView: a typed wrapper around a DynamicObject.
namespace Kingdee.BOS.Orm.DataEntity
{
    public class DynamicObjectView
    {
        public DynamicObjectView(DynamicObject dataEntity)
        {
            this.DataEntity = dataEntity;
        }

        public DynamicObject DataEntity { get; private set; }

        public static implicit operator DynamicObject(DynamicObjectView view)
        {
            return view == null ? null : view.DataEntity;
        }
    }
}
