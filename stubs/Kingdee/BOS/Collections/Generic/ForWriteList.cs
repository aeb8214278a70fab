// Stand-in for the platform's Kingdee.BOS.Collections.Generic.ForWriteList: a list filled once and then read.
using System.Collections.Generic;

namespace Kingdee.BOS.Collections.Generic
{
    public class ForWriteList<T> : List<T>
    {
        public ForWriteList()
        {
        }

        public ForWriteList(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
