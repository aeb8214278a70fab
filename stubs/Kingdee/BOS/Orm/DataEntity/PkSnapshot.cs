// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.PkSnapshot: the primary keys of one table as they were loaded.
namespace Kingdee.BOS.Orm.DataEntity
{
    public class PkSnapshot
    {
        public string TableName { get; set; }

        public object[] Oids { get; set; }
    }
}
