// Stand-in for the platform's Kingdee.BOS.Core.ListStrObject: a list of ids written as the inside of a SQL IN list.
using System.Collections.Generic;

namespace Kingdee.BOS.Core
{
    public class ListStrObject
    {
        private readonly List<string> _items;

        public ListStrObject(IEnumerable<string> items)
        {
            _items = items == null ? new List<string>() : new List<string>(items);
        }

        // The ids, comma separated.
        public string ListSetting
        {
            get { return string.Join(",", _items); }
        }
    }
}
