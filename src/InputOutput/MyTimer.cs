/*
 * Measures the time elapsed since construction for use in a using block. ToString formats the
 * message with the elapsed milliseconds as {0}. Dispose stops the stopwatch, so later ToString
 * calls report a fixed duration.
 */
using System;
using System.Diagnostics;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.InputOutput
{
    public class MyTimer : IDisposable
    {
        Stopwatch sw;
        string message;

        public MyTimer(string msg = "")
        {
            // An empty msg gets a localized default format. A custom msg needs a {0} placeholder
            // to show the milliseconds.
            if (msg == "")
            {
                msg = ResManager.LoadKDString("操作耗时 = {0}毫秒", "002002030007786", SubSystemType.BOS);
            }

            message = msg;
            sw = new Stopwatch();
            sw.Start();
        }

        public override string ToString()
        {
            if (sw != null)
            {
                return string.Format(message, sw.ElapsedMilliseconds);
            }
            else
            {
                return base.ToString();
            }
        }

        public void Dispose()
        {
            if (sw != null)
            {
                sw.Stop();
                var elapsedMilliseconds = sw.ElapsedMilliseconds;
            }
        }
    }
}
