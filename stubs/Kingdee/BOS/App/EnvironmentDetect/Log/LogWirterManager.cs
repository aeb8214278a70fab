// Stand-in for the platform's Kingdee.BOS.App.EnvironmentDetect.Log.LogWirterManager: the registered log writers of the environment detection.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.EnvironmentDetect.Log
{
    public static class LogWirterManager
    {
        private static readonly List<ILogWriter> Writers = new List<ILogWriter>();

        public static bool IsExistsLogger(string name)
        {
            lock (Writers)
            {
                return Writers.Any(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static void Add(ILogWriter writer)
        {
            lock (Writers)
            {
                Writers.Add(writer);
            }
        }
    }
}
