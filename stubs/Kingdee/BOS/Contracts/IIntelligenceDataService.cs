// Stand-in for the platform's Kingdee.BOS.Contracts.IIntelligenceDataService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.BusinessEntity;

    public interface IIntelligenceDataService
    {
        ResultInfo GetEntryDataAsyn(Context ctx, string data);
    }
}
