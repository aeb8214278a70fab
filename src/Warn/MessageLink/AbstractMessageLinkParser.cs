/*
 * Base for message link parsers. It keeps the parsing context and supplies no-link defaults:
 * IsLink is false, the link JSON is empty, and content and formats come back unchanged in both
 * string and LocaleValue form. Subclasses override only the members a link needs.
 */
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.App.Core.Warn.MessageLink
{
    /// <summary>
    /// 抽象连接解释器
    /// </summary>
    public abstract class AbstractMessageLinkParser : IMessageLinkParser
    {
        public ParsingContext ParsingContext { get; set; }


        /// <summary>
        /// Set before any subclass constructor body runs, so subclasses can read ParsingContext in
        /// their own constructors.
        /// </summary>
        public AbstractMessageLinkParser(ParsingContext parsingContext)
        {
            this.ParsingContext = parsingContext;
        }

        public virtual bool IsLink
        {
            get { return false; }
        }

        public virtual JSONObject GetLinkJson(string contentFomart, WarnRowData warnRowData)
        {
            return new JSONObject();
        }

        public virtual string ConvertLinkContentFormat(string contentFomart)
        {
            return contentFomart;
        }

        public virtual LocaleValue ConvertLinkContentFormat(LocaleValue contentFomart)
        {
            return contentFomart;
        }

        public virtual string GetLinkContent(string content, WarnRowData warnRowData)
        {
            return content;
        }

        public virtual LocaleValue GetLinkContent(LocaleValue content, WarnRowData warnRowData)
        {
            return content;
        }
    }
}
