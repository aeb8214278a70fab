/*
 * Registers a log writer that forwards detector messages to the platform Logger under the BAS
 * category. Initialize adds one instance by name and sets a static flag so that later calls return
 * at once.
 */
using Kingdee.BOS.App.EnvironmentDetect.Log;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.App.Core
{
     /// <summary>
     /// 环境检测问题简单实现
     /// </summary>
    public class DetectorLoggerWriter : ILogWriter
    {
        static bool isInitialize = false;
        public static void Initialize()
        {
            if (!isInitialize)
            {
                isInitialize = true;
                // The name check also prevents a second registration when an instance named
                // DetectorLoggerWriter was already added by other code.
                if (!LogWirterManager.IsExistsLogger("DetectorLoggerWriter"))
                {
                    LogWirterManager.Add(new DetectorLoggerWriter());
                }
            }
        }
        public DetectorLoggerWriter()
        {
            Name = "DetectorLoggerWriter";
        }
        public string Name { get; set; }
        public void Error(string msg, Exception ex)
        {
            Kingdee.BOS.Log.Logger.Error("BAS",msg,ex);
        }

        public void Info(string msg)
        {
            Kingdee.BOS.Log.Logger.Info("BAS",msg);
        }

        public void Warn(string msg)
        {
            Kingdee.BOS.Log.Logger.Info("BAS", msg);
        }

        public void Debug(string msg)
        {
            Kingdee.BOS.Log.Logger.Debug("BAS",msg);
        }
    }
}
