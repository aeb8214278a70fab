/*
 * Stopwatch based on DateTime.Now, with DateTime.MinValue meaning a time that is not set. Start
 * records the start, clears the end and marks the instance busy. Stop records the end only while
 * busy, so a second Stop keeps the first end time.
 */
using System;

namespace Kingdee.BOS.App.Core.Target.Parser
{
    public class TargetParseTimeSpan
    {
        public TimeSpan LastTimeSpan
        {
            get
            {
                // Between Start and Stop the end is still MinValue, so this returns
                // TimeSpan.MinValue rather than a partial span.
                if (this.dtStart == DateTime.MinValue || this.dtEnd == DateTime.MinValue)
                {
                    return TimeSpan.MinValue;
                }
                return this.dtEnd - this.dtStart;
            }
        }

        public DateTime BeginTime
        {
            get
            {
                return this.dtStart;
            }
        }

        public DateTime EndTime
        {
            get
            {
                return this.dtEnd;
            }
        }

        public TimeSpan RealTimeSpan
        {
            get
            {
                if (this.dtStart == DateTime.MinValue)
                {
                    return TimeSpan.MinValue;
                }
                // Measures up to now even after Stop, so it keeps growing. LastTimeSpan gives the
                // fixed duration.
                return DateTime.Now - this.dtStart;
            }
        }

        public bool IsBusy { get; set; }

        public void Start()
        {
            this.dtStart = DateTime.Now;
            this.dtEnd = DateTime.MinValue;
            this.IsBusy = true;
        }

        public void Stop()
        {
            if (this.IsBusy)
            {
                this.dtEnd = DateTime.Now;
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// MinValue is the "not set" marker that the span properties test for.
        /// </summary>
        private DateTime dtStart = DateTime.MinValue;

        private DateTime dtEnd = DateTime.MinValue;
    }
}
