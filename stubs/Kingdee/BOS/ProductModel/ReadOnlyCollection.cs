// Stand-in for the platform's Kingdee.BOS.ProductModel.ReadOnlyCollection<T>: a read-only list of the licence's items that can be searched.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.ProductModel
{
    public class ReadOnlyCollection<T> : System.Collections.ObjectModel.ReadOnlyCollection<T>
    {
        public ReadOnlyCollection(IList<T> list)
            : base(list)
        {
        }

        public bool Exists(Predicate<T> match)
        {
            return this.Any(item => match(item));
        }
    }
}
