/*
 * Holds warning rows keyed by a string, with the Dynamic data type as default.
 * DynamicDataDictionary derives each key from the row itself by reading the column named by
 * PrimaryKey. Callers can therefore load rows with AddRange and later look them up by primary
 * value with Get.
 */
using Kingdee.BOS.Core.Warn.Message;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn
{
    public class WarnDataDictionary
    {
        protected Dictionary<string, WarnRowData> _warnRowDatas;
        public WarnDataDictionary()
        {
            _warnRowDatas = new Dictionary<string, WarnRowData>();
            this.WarnDataType = WarnDataType.Dynamic;
        }
        public WarnDataType WarnDataType { get; set; }

        public void AddOrSet(string key, WarnRowData warnRowData)
        {
            // Silently overwrites an existing key, whereas Add below throws ArgumentException on a
            // duplicate.
            this._warnRowDatas[key] = warnRowData;
        }

        public void Add(string key, WarnRowData warnRowData)
        {
            this._warnRowDatas.Add(key, warnRowData);
        }

        public bool ContainsKey(string key)
        {
            return _warnRowDatas.ContainsKey(key);
        }

        public WarnRowData Get(string key)
        {
            WarnRowData warnRowData = null;
            // A missing key yields null rather than an exception.
            if (_warnRowDatas.TryGetValue(key, out warnRowData))
            {
                return warnRowData;
            }
            return null;
        }
    }

    public class DynamicDataDictionary : WarnDataDictionary
    {

        public string PrimaryKey { get; set; }
        public string PKFieldName { get; set; }


        public DynamicDataDictionary(string pkFieldName, string primaryKey)
        {
            this.WarnDataType = WarnDataType.Dynamic;
            this.PrimaryKey = primaryKey;
            this.PKFieldName = pkFieldName;
        }

        /// <summary>
        /// AddRange
        /// </summary>
        /// <param name="warnRowDatas"></param>
        public void AddRange(IEnumerable<WarnRowData> warnRowDatas)
        {
            foreach (var warnRowData in warnRowDatas)
            {
                this.Add(warnRowData);
            }
        }

        public void Add(WarnRowData warnRowData)
        {
            // The key is the row's PrimaryKey value as text, stored through AddOrSet. When two
            // rows share a value only the later one stays, so rows with values 7 and 7 leave one
            // entry.
            var key = warnRowData[this.PrimaryKey].ToString();
            this.AddOrSet(key, warnRowData);
        }
    }
}
