// Stand-in for the platform's Kingdee.BOS.Contracts.ISHRMessageService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using System;

    public interface ISHRMessageService
    {
        bool IsTodayFirstTimeLogin(Context ctx, DateTime time);
    }
}
