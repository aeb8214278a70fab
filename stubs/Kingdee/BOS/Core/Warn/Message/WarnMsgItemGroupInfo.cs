// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMsgItemGroupInfo: alert messages that share group field values.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMsgItemGroupInfo
    {
        public WarnMsgItemGroupInfo(string groupKey, List<string> groupFields)
        {
            this.GroupKey = groupKey;
            this.GroupFields = groupFields;
            this.WarnMsgItems = new List<WarnMessageItem>();
        }

        public string GroupKey { get; private set; }

        public List<string> GroupFields { get; private set; }

        public Dictionary<WarnVariableField, string> GroupFieldValues { get; set; }

        public List<WarnVariableField> GroupVariableFields
        {
            get { return this.GroupFieldValues == null ? new List<WarnVariableField>() : this.GroupFieldValues.Keys.ToList(); }
        }

        public List<WarnMessageItem> WarnMsgItems { get; private set; }
    }
}
