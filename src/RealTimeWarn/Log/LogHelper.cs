/*
 * Static logging helpers that write under the "WARN" category. Info and Error always log. Debug
 * logs only when the app setting read once in the static constructor equals "on". Every message
 * passes through GetMessage first.
 */
using Kingdee.BOS.Log;
using System;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Log
{
    public class LogHelper
    {
        public static bool IsDebug
        {
            get;
            private set;
        }

        static LogHelper()
        {
            // When no configuration is loaded, IsDebug stays false.
            if (KDConfiguration.Current != null )
            {
                 string strKey = KDConfiguration.Current.GetAppSettingItemValue("_realTimeWarnIsEnabledDeubug");
                 // The comparison is exact and case-sensitive, so "On" or "ON" leaves debug
                 // logging off.
                 if (strKey == "on")
                    IsDebug = true;
            }
        }

        public static void WriteLog(Context ctx,WarnLogInfo warnLogInfo)
        {
           
        }

        public static void Debug(string msgFormat, params object[] args)
        {
            // When debug is off, the message is never formatted, so the args cost nothing.
            if (IsDebug)
            {
                string msg = GetMessage(msgFormat, args);
                Logger.Debug("WARN", msg);
            }
        }

        public static void Info(string msgFormat, params object[] args)
        {
            string msg = GetMessage(msgFormat, args);
            Logger.Info("WARN", msg);
        }

        public static void Error(Exception ex, string msgFormat, params object[] args)
        {
            string msg = GetMessage(msgFormat, args);
            Logger.Error("WARN", msg, ex);
        }

        public static string GetMessage(string msgFormat, params object[] args)
        {
            string msg = msgFormat;
            // Formatting happens only when args are given. GetMessage("a {0}", 5) gives "a 5",
            // while GetMessage("a {0}") returns "a {0}" as is, with no FormatException.
            if (args != null && args.Length > 0)
            {
                msg = string.Format(msgFormat, args);
            }

            return msg;
        }
    }
}
