// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendDetialWarnMessage: one detail row of a merged message.
using System.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendDetialWarnMessage : DynamicObject
    {
        public SendDetialWarnMessage(DynamicObjectType dt) : base(dt)
        {
        }

        public WarnMessageItem WarnMessageItem { get; set; }

        public DataRow MobileMessage { get; set; }
    }
}
