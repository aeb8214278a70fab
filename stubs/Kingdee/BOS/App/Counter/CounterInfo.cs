// Stand-in for the platform's Kingdee.BOS.App.Counter.CounterInfo: times one piece of work for the usage counters.
using System;
using System.Diagnostics;

namespace Kingdee.BOS.App.Counter
{
    public class CounterInfo
    {
        private readonly Stopwatch watch = new Stopwatch();

        public DateTime BeginTime { get; private set; }

        public long ElapsedMilliseconds
        {
            get { return this.watch.ElapsedMilliseconds; }
        }

        public void BeginCount()
        {
            this.BeginTime = DateTime.Now;
            this.watch.Restart();
        }

        public void EndCount()
        {
            this.watch.Stop();
        }
    }
}
