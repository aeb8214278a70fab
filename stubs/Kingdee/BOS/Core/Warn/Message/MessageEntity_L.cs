// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.MessageEntity_L: a message's title and content in all languages.
namespace Kingdee.BOS.Core.Warn.Message
{
    public class MessageEntity_L
    {
        public LocaleValue Title { get; set; }

        public LocaleValue Content { get; set; }
    }
}
