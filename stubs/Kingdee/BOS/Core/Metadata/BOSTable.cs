// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BOSTable: the table of an entity; tables order from the head down to the deepest entry.
using System;
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.Core.Metadata
{
    public class BOSTable : IComparable<BOSTable>
    {
        public BOSTable(Entity entity)
        {
            this.Entity = entity;
        }

        public Entity Entity { get; private set; }

        // 0 for the head, one more for each entry level below it.
        public int Depth
        {
            get
            {
                int depth = 0;
                if (this.Entity is EntryEntity)
                {
                    depth = 1;
                    for (Entity parent = this.Entity.ParentEntity; parent is EntryEntity; parent = parent.ParentEntity)
                    {
                        depth++;
                    }
                }
                return depth;
            }
        }

        public int CompareTo(BOSTable other)
        {
            return other == null ? 1 : this.Depth.CompareTo(other.Depth);
        }
    }
}
