// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.RLWarnDynamicObject: real-time alert data held in a DynamicObject.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.RealTimeWarn
{
    public class RLWarnDynamicObject : RLWarnData
    {
        private readonly DynamicObject data;

        public RLWarnDynamicObject(DynamicObject data)
        {
            this.data = data;
        }

        public override object Row
        {
            get { return this.data; }
        }

        public override bool TryGetValue(string key, out object value)
        {
            if (this.data != null && key != null && this.data.DynamicObjectType.Properties.ContainsKey(key))
            {
                value = this.data[key];
                return true;
            }
            value = null;
            return false;
        }
    }
}
