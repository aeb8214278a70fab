/*
 * Pairs a MessageEntity with localized and plain title and content. GetMessageEntity_L builds a
 * MessageEntity_L from the localized title and content, passing each through
 * WarnParserHelper.CloneValue.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Warn.Message;


namespace Kingdee.BOS.App.Core.Warn.Builder
{
    public class MessageEntityExt
    {
        public LocaleValue Title_L { get; set; }
        public LocaleValue Content_L { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public MessageEntity MessageEntity { get; set; }
        public MessageEntityExt(MessageEntity messageEntity)
        {
            this.MessageEntity = messageEntity;
        }

        public MessageEntity_L GetMessageEntity_L()
        {
            MessageEntity_L messageEntity_L = new MessageEntity_L()
            {
                Title = WarnParserHelper.CloneValue(Title_L),
                Content = WarnParserHelper.CloneValue(Content_L)
            };
            return messageEntity_L;
        }
    }
}
