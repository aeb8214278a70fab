// Stand-in for the platform's Kingdee.BOS.LocaleValue: a text in several languages, keyed by LCID.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS
{
    public class LocaleValue : IEnumerable<KeyValuePair<int, string>>
    {
        private readonly Dictionary<int, string> values = new Dictionary<int, string>();

        public LocaleValue()
        {
        }

        // A text given without a locale is taken as that of the default locale, 2052.
        public LocaleValue(string value)
            : this(value, 2052)
        {
        }

        public LocaleValue(LocaleValue other)
        {
            if (other != null)
            {
                foreach (KeyValuePair<int, string> item in other.values)
                {
                    this.values[item.Key] = item.Value;
                }
            }
        }

        public LocaleValue(string value, int lcid)
        {
            this[lcid] = value;
        }

        public string this[int lcid]
        {
            get
            {
                string value;
                return this.values.TryGetValue(lcid, out value) ? value : null;
            }
            set
            {
                this.values[lcid] = value;
            }
        }

        public string GetString(int lcid)
        {
            return this[lcid];
        }

        public int Count
        {
            get { return this.values.Count; }
        }

        public ICollection<int> Keys
        {
            get { return this.values.Keys; }
        }

        public ICollection<string> Values
        {
            get { return this.values.Values; }
        }

        public void Add(int lcid, string value)
        {
            this.values[lcid] = value;
        }

        public void Add(KeyValuePair<int, string> item)
        {
            this.values[item.Key] = item.Value;
        }

        // Joins text to the value of every locale: after it when append is set, else before it.
        public void Merger(string text, string separator, bool append)
        {
            foreach (int lcid in this.values.Keys.ToList())
            {
                this.values[lcid] = append ? this.values[lcid] + separator + text : text + separator + this.values[lcid];
            }
        }

        public bool ContainsKey(int lcid)
        {
            return this.values.ContainsKey(lcid);
        }

        public bool TryGetValue(int lcid, out string value)
        {
            return this.values.TryGetValue(lcid, out value);
        }

        public bool Remove(int lcid)
        {
            return this.values.Remove(lcid);
        }

        public object Clone()
        {
            return new LocaleValue(this);
        }

        public IEnumerator<KeyValuePair<int, string>> GetEnumerator()
        {
            return this.values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public static implicit operator string(LocaleValue value)
        {
            return value == null ? null : value.ToString();
        }

        // A number kept as text (a size, a position); 0 when the text is no number.
        public static explicit operator int(LocaleValue value)
        {
            int result;
            return value != null && int.TryParse(value.ToString(), out result) ? result : 0;
        }

        // The text of that culture's locale, else the first text there is.
        public string ToString(System.Globalization.CultureInfo culture)
        {
            string value = culture == null ? null : this[culture.LCID];
            return string.IsNullOrEmpty(value) ? this.ToString() : value;
        }

        public bool EqualsIgnoreCase(string value)
        {
            return string.Equals(this.ToString(), value, System.StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return this.values.Values.FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? string.Empty;
        }
    }
}
