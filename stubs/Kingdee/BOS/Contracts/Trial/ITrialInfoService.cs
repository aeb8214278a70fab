// Stand-in for the platform's Kingdee.BOS.Contracts.Trial.ITrialInfoService, a service contract of this library.
using Kingdee.BOS.BusinessEntity.Trial;

namespace Kingdee.BOS.Contracts.Trial
{
    public interface ITrialInfoService
    {
        TrialInfo GetTrialInfo(Context ctx, string formid);
    }
}
