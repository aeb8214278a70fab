// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.Function.AbstractGetTimeFunction: GETTIME(), the current date and time in the user's time.
using System;

namespace Kingdee.BOS.Core.DynamicForm.Function
{
    public abstract class AbstractGetTimeFunction : AbstractFunction
    {
        public abstract DateTime GetCurrentUserTime();

        public abstract DateTime GetCurrentSystemTime();

        public override object Eval()
        {
            return this.GetCurrentUserTime();
        }
    }
}
