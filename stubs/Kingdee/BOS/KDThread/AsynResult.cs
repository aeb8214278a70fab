// Stand-in for the platform's Kingdee.BOS.KDThread.AsynResult: how a background task ended.
using System;

namespace Kingdee.BOS.KDThread
{
    public class AsynResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }

        public string Message { get; set; }
    }
}
