// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.Function.AbstractGetDateFunction: GETDATE(), today's date in the user's time.
using System;

namespace Kingdee.BOS.Core.DynamicForm.Function
{
    public abstract class AbstractGetDateFunction : AbstractFunction
    {
        public abstract DateTime GetCurrentUserTime();

        public abstract DateTime GetCurrentSystemTime();

        public override object Eval()
        {
            return this.GetCurrentUserTime().Date;
        }
    }
}
