// Stand-in for the platform's Kingdee.BOS.Collections.ObjectModel.CollectionWithParent<T>: a list of child entities that knows the entity owning it.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Kingdee.BOS.Collections.ObjectModel
{
    public class CollectionWithParent<T> : Collection<T>
    {
        public CollectionWithParent(IList<T> list, object parent)
            : base(list)
        {
            this.Parent = parent;
        }

        public object Parent { get; private set; }
    }
}
