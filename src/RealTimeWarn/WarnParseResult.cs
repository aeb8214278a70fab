/*
 * Outcome of a warn parse: whether any rule warned, a level, the sent message entries and the warn
 * data.
 */
using Kingdee.BOS.Core.RealTimeWarn;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    public class WarnParseResult
    {
        public bool IsWarning { get; set; }

        public int Levle { get; set; }
        public List<WarnMessageInfo> WarnMessageInfo { get; set; }

        public RLWarnData WarnData { get; set; }
    }
}
