// Stand-in for the platform's Kingdee.BOS.Log.ILogWriter: a named writer the log manager hands messages to.
using System;

namespace Kingdee.BOS.Log
{
    public interface ILogWriter
    {
        string Name { get; set; }

        void Error(string msg, Exception ex);

        void Info(string msg);

        void Warn(string msg);

        void Debug(string msg);
    }
}
