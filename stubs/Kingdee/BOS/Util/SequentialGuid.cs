// Stand-in for the platform's Kingdee.BOS.Util.SequentialGuid: GUIDs whose order follows their creation time.
using System;
using System.Threading;

namespace Kingdee.BOS.Util
{
    public static class SequentialGuid
    {
        private static long lastTicks;

        public static Guid NewGuid()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            long ticks = DateTime.UtcNow.Ticks;
            long last;
            do
            {
                last = Interlocked.Read(ref lastTicks);
                if (ticks <= last)
                {
                    ticks = last + 1;
                }
            }
            while (Interlocked.CompareExchange(ref lastTicks, ticks, last) != last);
            byte[] time = BitConverter.GetBytes(ticks);
            Array.Reverse(time);
            Array.Copy(time, 0, bytes, 8, 8);
            return new Guid(bytes);
        }

        public static Guid NewNativeGuid()
        {
            return Guid.NewGuid();
        }
    }
}
