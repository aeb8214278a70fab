// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.FormBusinessService: a business service configured on a form or an operation (its action, class, condition and parameters).
using System;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FormBusinessService : Element
    {
        public long ActionId { get; set; }

        public int ActionPoint { get; set; }

        public string ClassName { get; set; }

        public RaiseEventType DefaultRaiseEventType { get; set; }

        public string PushClassName { get; set; }

        public string PreCondition { get; set; }

        public string Parameters { get; set; }

        public LocaleValue Description { get; set; } = new LocaleValue();

        public int Seq { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool IsForbidden { get; set; }

        public string ExcludedRuleIds { get; set; }

        private readonly System.Collections.Generic.Dictionary<string, object> _cacheData = new System.Collections.Generic.Dictionary<string, object>();

        // Data a service keeps between its runs (such as its function library).
        public void SetCacheData(string key, object value)
        {
            this._cacheData[key] = value;
        }

        public bool TryGetCacheData<T>(string key, out T value)
        {
            object cached;
            if (this._cacheData.TryGetValue(key, out cached) && cached is T)
            {
                value = (T)cached;
                return true;
            }
            value = default(T);
            return false;
        }

        // The parameters, one a line.
        public string[] GetParameters()
        {
            return string.IsNullOrEmpty(this.Parameters) ? new string[0] : this.Parameters.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
