// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendDisplayWarnMessage: an alert display record, a data row.
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendDisplayWarnMessage : DynamicObject
    {
        public SendDisplayWarnMessage(DynamicObjectType dt) : base(dt)
        {
        }

        public JSONObject Data { get; set; }

        public WarnMessageItem WarnMessageItem { get; set; }
    }
}
