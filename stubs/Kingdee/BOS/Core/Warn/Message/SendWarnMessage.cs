// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendWarnMessage: one merged message for one user, a data row.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendWarnMessage : DynamicObject
    {
        public SendWarnMessage(DynamicObjectType dt) : base(dt)
        {
        }

        public string Id { get; set; }

        public long UserId { get; set; }

        public List<WarnMessageItem> WarnMessageItems { get; set; }

        public List<SendDetialWarnMessage> SendDetialMessages { get; set; }

        public DataTable SendMoblieMessages { get; set; }
    }
}
