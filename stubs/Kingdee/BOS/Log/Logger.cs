// Stand-in for the platform's Kingdee.BOS.Log.Logger: writes plain text lines to LogFile, or to stderr when none is set.
using System;
using System.IO;

namespace Kingdee.BOS.Log
{
    public static class Logger
    {
        private static readonly object SyncRoot = new object();

        public static string LogFile { get; set; }

        public static void Error(string source, string message, Exception ex)
        {
            Write("ERROR", source, ex == null ? message : message + Environment.NewLine + ex);
        }

        public static void Error(string source, string message)
        {
            Write("ERROR", source, message);
        }

        public static void Info(string source, string message)
        {
            Write("INFO", source, message);
        }

        public static void Info(string source, string message, bool force)
        {
            Write("INFO", source, message);
        }

        public static void Debug(string source, string message)
        {
            Write("DEBUG", source, message);
        }

        private static void Write(string level, string source, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, source, message);
            lock (SyncRoot)
            {
                if (string.IsNullOrEmpty(LogFile))
                {
                    Console.Error.WriteLine(line);
                }
                else
                {
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
            }
        }
    }
}
