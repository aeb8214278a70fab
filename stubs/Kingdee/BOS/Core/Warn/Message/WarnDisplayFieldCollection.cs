// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnDisplayFieldCollection: the shown columns of an alert plan.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnDisplayFieldCollection : List<WarnDisplayField>
    {
    }
}
