// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorItemInfo: a field key an ORM load or query selects (its key, and the property its value is read into).
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorItemInfo
    {
        private string _propertyName;

        // "key as name" selects the key into that name.
        public SelectorItemInfo(string key)
        {
            int alias = key == null ? -1 : key.IndexOf(" as ", System.StringComparison.OrdinalIgnoreCase);
            this.Key = alias < 0 ? key : key.Substring(0, alias).Trim();
            this._propertyName = alias < 0 ? null : key.Substring(alias + 4).Trim();
        }

        public string Key { get; set; }

        // The name the selected value is read under; the key by default.
        public string PropertyName
        {
            get { return string.IsNullOrEmpty(this._propertyName) ? this.Key : this._propertyName; }
            set { this._propertyName = value; }
        }

        // The key a query selects the item by; items with the same select key are selected once.
        public virtual string GetSelectFieldKey()
        {
            return this.Key;
        }

        // One item for each key; a key may also be a comma-separated list of keys.
        public static List<SelectorItemInfo> CreateItems(params string[] keys)
        {
            return keys.Where(k => k != null)
                .SelectMany(k => k.Split(','))
                .Select(k => k.Trim())
                .Where(k => k.Length > 0)
                .Select(k => new SelectorItemInfo(k))
                .ToList();
        }
    }
}
