// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.FinishWriteBackEventArgs: raised when a write-back has finished.
using System;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class FinishWriteBackEventArgs : EventArgs
    {
    }
}
