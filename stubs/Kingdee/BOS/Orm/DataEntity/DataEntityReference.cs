// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DataEntityReference: the id of a referenced object and, once loaded, the object.
namespace Kingdee.BOS.Orm.DataEntity
{
    public class DataEntityReference
    {
        public DataEntityReference(object oid)
        {
            this.Oid = oid;
        }

        public object Oid { get; private set; }

        public object DataEntity { get; set; }
    }
}
