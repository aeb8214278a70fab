// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnCardSetFieldCollection: the fields of an alert card, with its title.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnCardSetFieldCollection : List<WarnCardSetField>
    {
        public string CardTitle { get; set; }
    }
}
