/*
 * Stores variable values under exact, case-sensitive keys. A value is either a LocaleValue holding
 * text per language or any other object, which is read through ToString. String reads pick the
 * LocaleValue entry for a language id, LCID by default, and return empty text for null or missing
 * values. Set ignores keys already present, so the first value written for a key stays, and the
 * Languages list drives the methods that return one key in every language.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 变量值字典，提供变量值保存与返回取值（支持多语）,key大小写敏感；
    /// </summary>
    [Obsolete("relace with Kingdee.BOS.Core.Warn.VariableValueDictionary")]
    public class VariableValueDictionaryObsolete:IEnumerable<KeyValuePair<string,string>>
    {
        /// <summary>
        /// Holds raw values; LocaleValue objects are kept whole and turned into strings only when
        /// read.
        /// </summary>
        Dictionary<string, object> _dict;

        /// <summary>
        /// 默认字符显示语言，默认值2052，简体中文
        /// </summary>
        public int LCID
        {
            get;
            set;
        }

        /// <summary>
        /// 语言定义列表，可以从LocalUtils.GetLanguages函数取得；
        /// </summary>
        public List<LanguageInfo> Languages
        {
            get;
            set;
        }
        /// <summary>
        /// 默认构造函数；
        /// </summary>
        public VariableValueDictionaryObsolete()
        {
            this._dict = new Dictionary<string, object>();
            this.Languages = new List<LanguageInfo>();
            this.LCID = 2052; //默认语言
        }

        /// <summary>
        /// 带语言的构造函数；
        /// </summary>
        /// <param name="languages"></param>
        /// <param name="lcid"></param>
        public VariableValueDictionaryObsolete(List<LanguageInfo> languages, int lcid)
            : this()
        {
            // languages may be null; the all-language methods treat null like an empty list and
            // fall back to LCID.
            this.Languages = languages;
            this.LCID = lcid;
        }

        /// <summary>
        /// 带语言的构造函数；
        /// </summary>
        /// <param name="languages"></param>
        public VariableValueDictionaryObsolete(List<LanguageInfo> languages)
            : this(languages, 2052)
        {
        }

        /// <summary>
        /// 字典Children个数
        /// </summary>
        public int Count
        {
            get { return this._dict.Count; }
        }

        /// <summary>
        /// 取值，LCID设置为当前的字符串语言；
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string this[string key]
        {
            get
            {
                return this.GetValue(key);
            }
            set
            {
                // Assigning to an existing key does nothing because Set keeps the first value:
                // d["k"]="a" then d["k"]="b" leaves "a".
                this.Set(key, value);
            }
        }

        /// <summary>
        /// 取值；
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetValue(string key)
        {
            return this.GetValue(key, this.LCID);          
        }

        /// <summary>
        /// 取值（指定语言）；
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetValue(string key,int lcid)
        {
            object value = null;
            // A missing key and a stored null both give an empty string here; ContainsKey or
            // TryGetValue tells them apart.
            if (this._dict.TryGetValue(key, out value))
            {
                if (value is LocaleValue)
                {
                    // Picking the entry for lcid is left to LocaleValue's own indexer.
                    return (value as LocaleValue)[lcid];
                }
                else if (value != null)
                {
                    return value.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Unlike GetValue, a LocaleValue comes back whole instead of resolved to one language;
        /// other values still come back as strings, and missing or null as an empty string.
        /// </summary>
        public object GetObjectValue(string key)
        {
            object value = null;
            if (this._dict.TryGetValue(key, out value))
            {
                if (value is LocaleValue)
                {
                    return value as LocaleValue;
                }
                else if (value != null)
                {
                    return value.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// 设置值，不支持重复key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Set(string key, object value)
        {
            // The first write wins; a null value can be stored, and later reads return it as empty
            // text.
            if (!this._dict.ContainsKey(key))
            {
                this._dict[key] = value;
            }
        }
        /// <summary>
        /// 是否包含key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(String key)
        {
            return this._dict.ContainsKey(key);
        }
        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(string key, out string value)
        {
            return this.TryGetValue(key, this.LCID, out value);
        }

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="lcid"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(string key,int lcid, out string value)
        {
            // Returns true for any present key, even when the value is null or the language entry
            // is empty, so true does not promise non-empty text.
            value = string.Empty;
            object val = null;
            if(this._dict.TryGetValue(key,out val))
            {
                value = string.Empty;
                if(val is LocaleValue)
                {
                    value = (val as LocaleValue)[lcid];
                }
                else
                {
                    value = val == null ? string.Empty : val.ToString();
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 取得指定Key的所有语言对应值的数组，顺序同Languages的顺序，第一个为以认字符显示语言；
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string[] GetAllLanuageValueStrings(string key)
        {
            // Without languages the array has one element, for LCID; otherwise it has one element
            // per language in list order, so two languages give two strings.
            if (this.Languages == null || this.Languages.Count < 1)
            {
                return new string[] { GetValue(key) };
            }
            else
            {
                List<string> values = new List<string>();
                foreach (LanguageInfo lang in this.Languages)
                {
                    values.Add(this.GetValue(key, lang.LocaleId));
                }
                return values.ToArray();
            }
        }

        /// <summary>
        /// 取得指定Key的LocalValue值；
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public LocaleValue GetAllLanuageLocalValues(string key)
        {
            // Builds a new LocaleValue from the stored values whatever their type, so a plain
            // string is copied under every language id.
            LocaleValue value = new LocaleValue();
            if (this.Languages == null || this.Languages.Count < 1)
            {
                value[LCID] = GetValue(key);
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

        /// <summary>
        /// 变量值KeyValue，不转译Value
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> KeyValues
        {
            get
            {
                // Exposes the internal dictionary itself, with LocaleValue objects not translated.
                return this._dict;
            }
        }

        /// <summary>
        /// 以指定语言转为Key-string值字典
        /// </summary>
        /// <param name="lcid"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetKeyStringValues(int lcid)
        {
            Dictionary<string, string> strValues = new Dictionary<string, string>();
            foreach (var kv in this._dict)
            {
                // Each key maps to its text in the given language through ToValueString, which
                // follows the same rules as GetValue.
                strValues[kv.Key] = ToValueString(kv.Value, lcid);
            }
            return strValues;
        }

        /// <summary>
        /// 获取Key-string字典，格式化LocaleValueString时采用LCID语言；
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetKeyStringValues()
        {
            return this.GetKeyStringValues(this.LCID);
        }

        /// <summary>
        /// Enumeration calls ToString on each value instead of picking an LCID entry, so
        /// LocaleValue text here depends on LocaleValue's own ToString; GetKeyStringValues gives
        /// text in one language.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _dict.Select(c => new KeyValuePair<string, string>(c.Key, c.Value == null ? string.Empty : c.Value.ToString())).GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator yields the same pairs as the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dict.Select(c => new KeyValuePair<string, string>(c.Key, c.Value == null ? string.Empty : c.Value.ToString())).GetEnumerator();
        }

        /// <summary>
        /// Shared conversion behind GetKeyStringValues: a LocaleValue by lcid, any other object by
        /// ToString, null as empty.
        /// </summary>
        private string ToValueString(object val, int lcid)
        {
            if (val is LocaleValue)
            {
                return (val as LocaleValue)[lcid];
            }
            else if (val != null)
            {
                return val.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
