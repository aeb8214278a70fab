// Stand-in for the platform's Kingdee.BOS.Core.Warn.VariableValueDictionary: alert variable values by key, with texts per language.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Warn
{
    public class VariableValueDictionary : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, object> dict = new Dictionary<string, object>();

        public VariableValueDictionary()
        {
            this.Languages = new List<LanguageInfo>();
            this.LCID = 2052;
        }

        public VariableValueDictionary(List<LanguageInfo> languages) : this(languages, 2052)
        {
        }

        public VariableValueDictionary(List<LanguageInfo> languages, int lcid) : this()
        {
            this.Languages = languages;
            this.LCID = lcid;
        }

        public int LCID { get; set; }

        public List<LanguageInfo> Languages { get; set; }

        public int Count
        {
            get { return this.dict.Count; }
        }

        public string this[string key]
        {
            get { return this.GetValue(key); }
            set { this.Set(key, value); }
        }

        public IEnumerable<KeyValuePair<string, object>> KeyValues
        {
            get { return this.dict; }
        }

        public void Set(string key, object value)
        {
            if (!this.dict.ContainsKey(key))
            {
                this.dict[key] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            return this.dict.ContainsKey(key);
        }

        public string GetValue(string key)
        {
            return this.GetValue(key, this.LCID);
        }

        public string GetValue(string key, int lcid)
        {
            object value;
            return this.dict.TryGetValue(key, out value) ? ToValueString(value, lcid) : string.Empty;
        }

        public object GetObjectValue(string key)
        {
            object value;
            if (this.dict.TryGetValue(key, out value))
            {
                if (value is LocaleValue)
                {
                    return value;
                }
                return value == null ? string.Empty : value.ToString();
            }
            return string.Empty;
        }

        public object GetObjectRealValue(string key)
        {
            object value;
            return this.dict.TryGetValue(key, out value) ? value : null;
        }

        public bool TryGetValue(string key, out string value)
        {
            return this.TryGetValue(key, this.LCID, out value);
        }

        public bool TryGetValue(string key, int lcid, out string value)
        {
            object val;
            if (this.dict.TryGetValue(key, out val))
            {
                value = ToValueString(val, lcid);
                return true;
            }
            value = string.Empty;
            return false;
        }

        public LocaleValue GetAllLanuageLocalValues(string key)
        {
            LocaleValue value = new LocaleValue();
            if (this.Languages == null || this.Languages.Count < 1)
            {
                value[this.LCID] = this.GetValue(key);
            }
            else
            {
                foreach (LanguageInfo lang in this.Languages)
                {
                    value[lang.LocaleId] = this.GetValue(key, lang.LocaleId);
                }
            }
            return value;
        }

        public Dictionary<string, string> GetKeyStringValues()
        {
            return this.GetKeyStringValues(this.LCID);
        }

        public Dictionary<string, string> GetKeyStringValues(int lcid)
        {
            return this.dict.ToDictionary(x => x.Key, x => ToValueString(x.Value, lcid));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return this.dict.Select(x => new KeyValuePair<string, string>(x.Key, x.Value == null ? string.Empty : x.Value.ToString())).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private static string ToValueString(object val, int lcid)
        {
            if (val is LocaleValue)
            {
                return ((LocaleValue)val)[lcid];
            }
            return val == null ? string.Empty : val.ToString();
        }
    }
}
