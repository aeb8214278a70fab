// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DataEntityCollectionWithSnapshot<T>: a list of entities with the primary keys they were loaded with.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DataEntityCollectionWithSnapshot<T> : Collection<T>
    {
        public DataEntityCollectionWithSnapshot()
        {
        }

        public DataEntityCollectionWithSnapshot(PkSnapshot pkSnapshot, IEnumerable<T> items)
        {
            this.PkSnapshot = pkSnapshot;
            if (items != null)
            {
                foreach (T item in items)
                {
                    Add(item);
                }
            }
        }

        public PkSnapshot PkSnapshot { get; set; }
    }
}
