// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.KDBizTipsManager: how long cached business tips are kept.
using System;

namespace Kingdee.BOS.BizTipsInfo
{
    public static class KDBizTipsManager
    {
        public static TimeSpan GetCacheTimeSpan()
        {
            return TimeSpan.FromMinutes(30);
        }

        // The tip kept for an error of a subsystem. No tips centre is configured here (see
        // KDBizTipsServerConfig), so no tip is found and the caller builds its own message.
        public static bool TryGetBizTipsInfoWithException(string subSystem, Exception exception, KDBizTipsMsgArgs args, ref IBizTipsInfo tipsInfo)
        {
            return false;
        }
    }
}
