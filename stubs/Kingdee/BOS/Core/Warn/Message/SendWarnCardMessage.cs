// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendWarnCardMessage: an alert card record, a data row.
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendWarnCardMessage : DynamicObject
    {
        public SendWarnCardMessage(DynamicObjectType dt) : base(dt)
        {
        }

        public JSONObject Data { get; set; }

        public WarnMessageItem WarnMessageItem { get; set; }
    }
}
