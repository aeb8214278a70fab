/*
 * Extension method that passes a message entity's plain and localized content templates through a
 * link parser's format conversion. A null parser leaves the entity as it is.
 */
using Kingdee.BOS.App.Core.Warn.Builder;

namespace Kingdee.BOS.App.Core.Warn.MessageLink
{
    public static class MessageLinkHelper
    {
        public static void SetLink(this IMessageLinkParser messageLinkParser, MessageEntityExt messageEntityExt)
        {
            if (messageLinkParser != null)
            {
                // Both forms are converted, so the localized content keeps the same link tag as
                // the plain content.
                messageEntityExt.Content = messageLinkParser.ConvertLinkContentFormat(messageEntityExt.Content);
                messageEntityExt.Content_L = messageLinkParser.ConvertLinkContentFormat(messageEntityExt.Content_L);
            }
        }
    }
}
