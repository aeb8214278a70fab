// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnPeoperFiles: the styled fields a light-app setting page posts (JSON).
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class WarnPeoperFiles
    {
        public List<Variableitems> variableitems { get; set; }
    }
}
