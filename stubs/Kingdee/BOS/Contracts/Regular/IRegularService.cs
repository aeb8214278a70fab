// Stand-in for the platform's Kingdee.BOS.Contracts.Regular.IRegularService: the members this library calls through it.
namespace Kingdee.BOS.Contracts.Regular
{
    using Kingdee.BOS.Core.Regular;

    public interface IRegularService
    {
        RegularModel GetRegularModel(Context ctx, string regularId);
    }
}
