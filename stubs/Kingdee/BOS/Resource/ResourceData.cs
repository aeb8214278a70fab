// Stand-in for the platform's Kingdee.BOS.Resource.ResourceData: the texts of one locale, by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Resource
{
    public class ResourceData
    {
        public List<ResItem> Items { get; } = new List<ResItem>();

        public void AddItem(ResItem item)
        {
            this.Items.RemoveAll(i => string.Equals(i.Name, item.Name, StringComparison.OrdinalIgnoreCase));
            this.Items.Add(item);
        }

        public string GetResourceValue(string name)
        {
            ResItem item = this.Items.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
            return item == null ? null : item.Value;
        }
    }
}
