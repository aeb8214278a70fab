// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.MessageGroupTitle: the header of a light-app message group.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class MessageGroupTitle
    {
        public MessageValueCollection Titles { get; set; }

        public MessageGroupExtendInfo ExendInfo { get; set; }
    }
}
