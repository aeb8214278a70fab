// Stand-in for the platform's Kingdee.BOS.ServiceHelper.TimeServiceHelper: hands the call to this library's ITimeService.
// Files of src import Kingdee.BOS.ServiceHelper without naming a helper of it; this one gives the namespace its content.
namespace Kingdee.BOS.ServiceHelper
{
    using System;
    using Kingdee.BOS.Contracts;

    public static class TimeServiceHelper
    {
        public static DateTime GetSystemDateTime(Context ctx)
        {
            return ServiceFactory.GetService<ITimeService>(ctx).GetSystemDateTime(ctx);
        }
    }
}
