/*
 * Keeps one SysReport per report page in a static dictionary shared by every
 * SysReportInstanceCache object, keyed by page id and compared case-insensitively.
 * GetSysReportInstanceCache creates, initializes and stores an instance under a lock on a miss,
 * and ClearCache removes one by key.
 */
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using System;
using System.Collections.Concurrent;

namespace Kingdee.BOS.App.Core.Report
{
    public class SysReportInstanceCache
    {

        static TimeSpan begintime = new TimeSpan(DateTime.Now.Ticks);
        private static ConcurrentDictionary<string, SysReport> _cache = new ConcurrentDictionary<string, SysReport>(StringComparer.OrdinalIgnoreCase);
        private static object lockobj = new object();


        /// <summary>
        /// 删除缓存中的实例
        /// </summary>
        /// <param name="key">缓存键值，这个参数在打开报表页面的时候，传入上下文的wfid，即打开报表界面页面Id</param>
        public void ClearCache(string key)
        {
            SysReport report = null;

            if (_cache.ContainsKey(key))
            {
                // TryRemove does nothing if another thread removed the key after ContainsKey; a
                // null key throws ArgumentNullException.
                _cache.TryRemove(key, out report);
            }
        }

        /// <summary>
        /// The report instance of the parameter's page: made and initialized on first use, then
        /// kept under the page id until ClearCache removes it.
        /// </summary>
        public SysReport GetSysReportInstanceCache(ReportServiceParameter parameter)
        {
            lock (lockobj)
            {
                SysReport report;
                // A null PageId is keyed as the empty string, so all parameters without a page id
                // share one instance. A hit returns the cached report even when the new parameter
                // differs, since only the key is checked.
                if (!_cache.TryGetValue(parameter.PageId ?? string.Empty, out report))
                {
                    // If construction or Initialize throws, nothing is stored, and the next call
                    // for that key tries again.
                    report = new SysReport(parameter);
                    report.Initialize();
                    _cache[parameter.PageId ?? string.Empty] = report;
                }
                return report;
            }
        }

        private static void startnew(AsynResult ar)
        {
            if (!ar.Success && ar.Exception != null)
            {
                Logger.Error("GetSysReportInstanceCache", "获取报表实例缓存出错。", ar.Exception);
            }
        }
    }
}
