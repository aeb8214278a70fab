/*
 * Chooses the link parser for a parsing context. For a source that is not a report, it looks for
 * the bill number variable. When the form's element type is 400, it matches the form's number
 * field key ignoring case; for other types it takes the first variable whose form field is a
 * BillNoField. A match that has a form field yields a BillNoLinkParser. Report sources and failed
 * searches get an EmptyLinkParser.
 */
using System.Linq;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn.MessageLink
{
    public class MessageLinkPaserProvider
    {
        public IMessageLinkParser GetLinkParser(ParsingContext parsingContext)
        {
            if (!parsingContext.IsReportDataSource)
            {
                WarnVariableField warnVariableField = null;
                Form form = parsingContext.WarnDataSourceMetadata.BusinessInfo.GetForm();
                if (form.ElementType == 400)
                {
                    foreach (WarnVariableField item in parsingContext.AllVariableFieldCollection)
                    {
                        Field tempField = item.FormField;
                        // Variables without a form field are skipped, and the first match ends the
                        // search.
                        if (tempField != null && StringUtils.EqualsIgnoreCase(form.NumberFieldKey, tempField.Key))
                        {
                            warnVariableField = item;
                            break;
                        }
                    }
                }
                else
                {
                    // A null FormField fails the type test, so such variables are never picked
                    // here.
                    warnVariableField = parsingContext.AllVariableFieldCollection.FirstOrDefault(c => c.FormField is BillNoField);
                }
                if (warnVariableField != null && warnVariableField.FormField != null)
                {
                    return new BillNoLinkParser(parsingContext, warnVariableField);
                }
            }
          
            return new EmptyLinkParser(parsingContext);          
        }
    }
}
