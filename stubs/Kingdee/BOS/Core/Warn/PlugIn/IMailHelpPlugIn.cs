// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.IMailHelpPlugIn: supplies report variables for alert mails.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public interface IMailHelpPlugIn
    {
        List<WarnMessageVeriable> GetReportFilterField(Context ctx, string warnId);

        List<WarnMessageVeriable> GetSqlRptVeriable(Context ctx, Form dataSourceForm);
    }
}
