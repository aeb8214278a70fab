// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.PkSnapshotSet: the loaded primary keys of an entity, one snapshot a table.
using System.Collections.Generic;

namespace Kingdee.BOS.Orm.DataEntity
{
    public class PkSnapshotSet
    {
        private readonly List<PkSnapshot> _snapshots = new List<PkSnapshot>();

        public List<PkSnapshot> Snapshots
        {
            get { return _snapshots; }
        }
    }
}
