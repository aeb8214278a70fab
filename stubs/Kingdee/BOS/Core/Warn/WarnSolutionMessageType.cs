// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnSolutionMessageType: the channels an alert plan sends by (flags).
using System;

namespace Kingdee.BOS.Core.Warn
{
    [Flags]
    public enum WarnSolutionMessageType
    {
        None = 0,
        MESSAGE = 1,
        MOBILE = 2
    }
}
