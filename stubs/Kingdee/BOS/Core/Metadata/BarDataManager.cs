// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BarDataManager: a menu or tool bar, the container of its items.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.BarElement;

namespace Kingdee.BOS.Core.Metadata
{
    public class BarDataManager
    {
        public string Id { get; set; }

        public List<BarItem> BarItems { get; set; } = new List<BarItem>();

        public List<BarItemLink> BarItemLinks { get; set; } = new List<BarItemLink>();

        public void AddBarItem(BarItem item)
        {
            this.BarItems.Add(item);
        }

        public BarItem GetBarItem(string key)
        {
            return this.BarItems.Find(i => string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        // Takes the item off the bar, with its placements.
        public void RemoveBarItem(BarItem item)
        {
            if (item == null)
            {
                return;
            }
            this.BarItems.Remove(item);
            this.BarItemLinks.RemoveAll(l => string.Equals(l.BarItemKey, item.Key, StringComparison.OrdinalIgnoreCase));
        }

        // The items by key.
        public Dictionary<string, BarItem> GetAllBarItems()
        {
            Dictionary<string, BarItem> items = new Dictionary<string, BarItem>(StringComparer.OrdinalIgnoreCase);
            foreach (BarItem item in this.BarItems)
            {
                items[item.Key ?? string.Empty] = item;
            }
            return items;
        }
    }
}
