// Stand-in for the platform's Kingdee.BOS.Util.DateTimeFormatUtils: Unix times.
using System;

namespace Kingdee.BOS.Util
{
    public static class DateTimeFormatUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long CurrentTimeMillis()
        {
            return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        }

        public static long GetTimestamp(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
