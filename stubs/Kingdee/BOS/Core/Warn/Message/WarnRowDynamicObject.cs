// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnRowDynamicObject: an alert row over a DynamicObject.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnRowDynamicObject : WarnRowData
    {
        public WarnRowDynamicObject(DynamicObject dataRow)
        {
            this.DataRow = dataRow;
            this.WarnDataType = WarnDataType.Dynamic;
        }

        public DynamicObject DataRow { get; private set; }

        public override object this[string key]
        {
            get { return this.DataRow[key]; }
        }

        public override bool IsExistsField(string key)
        {
            return key != null && this.DataRow.DynamicObjectType.Properties.ContainsKey(key);
        }
    }
}
