// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.MessageGroup: light-app alert messages that share a group value.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class MessageGroup
    {
        public MessageGroup()
        {
            this.MessageDetialCollection = new List<WarnAppMessageDetial>();
            this.MessageTitleFields = new List<MessageTitleField>();
        }

        public long GroupId { get; set; }

        public string GroupValue { get; set; }

        public string GroupDisplay { get; set; }

        public string GroupFormId { get; set; }

        public string GroupFieldName { get; set; }

        public string GroupSummaryName { get; set; }

        public string SummaryValue { get; set; }

        public int ColumnCount { get; set; }

        public MessageGroupTitle GroupTitle { get; set; }

        public List<MessageTitleField> MessageTitleFields { get; set; }

        public List<WarnAppMessageDetial> MessageDetialCollection { get; set; }
    }
}
