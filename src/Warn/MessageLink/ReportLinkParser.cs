/*
 * Link parser whose two format conversions only call the base and return the format unchanged.
 * With no other overrides, IsLink stays false and the link JSON stays empty.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn.MessageLink
{
    public class ReportLinkParser:AbstractMessageLinkParser
    {
        public ReportLinkParser(ParsingContext parsingContext)
            : base(parsingContext)
        { 
        }

        public override string ConvertLinkContentFormat(string contentFomart)
        {
            return base.ConvertLinkContentFormat(contentFomart);
        }

        public override LocaleValue ConvertLinkContentFormat(LocaleValue contentFomart)
        {
            return base.ConvertLinkContentFormat(contentFomart);
        }
    }
}
