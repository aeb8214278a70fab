// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnRowData: one row of alert data.
namespace Kingdee.BOS.Core.Warn.Message
{
    public abstract class WarnRowData
    {
        public WarnDataType WarnDataType { get; set; }

        public abstract object this[string key] { get; }

        public abstract bool IsExistsField(string key);

        public object Get(string key)
        {
            return this.IsExistsField(key) ? this[key] : null;
        }

        public bool TryGetValue(string key, out object value)
        {
            if (this.IsExistsField(key))
            {
                value = this[key];
                return true;
            }
            value = null;
            return false;
        }
    }
}
