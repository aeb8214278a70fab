/*
 * Link parser with no overrides, so it keeps every no-link default of AbstractMessageLinkParser;
 * the provider returns it when no bill number link applies.
 */
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.Warn.MessageLink
{
    public class EmptyLinkParser:AbstractMessageLinkParser
    {
        public EmptyLinkParser(ParsingContext parsingContext)
            : base(parsingContext)
        { 
        }
    }
}
