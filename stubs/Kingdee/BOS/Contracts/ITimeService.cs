// Stand-in for the platform's Kingdee.BOS.Contracts.ITimeService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using System;

    public interface ITimeService
    {
        DateTime GetUserDateTime(Context ctx);
        DateTime GetSystemDateTime(Context ctx);
    }
}
