// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.MessageGroupExtendInfo: the extra header (e.g. contacts) of a light-app message group.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class MessageGroupExtendInfo
    {
        public string Caption { get; set; }

        public int DisplayModel { get; set; }

        public List<TextItem> Items { get; set; }
    }
}
