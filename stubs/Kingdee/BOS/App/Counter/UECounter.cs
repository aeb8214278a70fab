// Stand-in for the platform's Kingdee.BOS.App.Counter.UECounter: collects usage counters of a data centre and commits
// them; no counter service is here, so they are committed to the log.
using System.Collections.Generic;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Counter
{
    public class UECounter
    {
        private readonly Context ctx;

        private readonly List<CounterInfo> counters = new List<CounterInfo>();

        public UECounter(Context ctx)
        {
            this.ctx = ctx;
        }

        public void Add(CounterInfo counter)
        {
            this.counters.Add(counter);
        }

        public void Commit()
        {
            foreach (CounterInfo counter in this.counters)
            {
                Logger.Info("UECounter", string.Format("{0} {1} {2}ms", this.ctx == null ? string.Empty : this.ctx.DBId, counter.BeginTime, counter.ElapsedMilliseconds));
            }
            this.counters.Clear();
        }
    }
}
