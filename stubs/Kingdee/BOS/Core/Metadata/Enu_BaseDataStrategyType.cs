// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Enu_BaseDataStrategyType: how a base-data form is shared among organisations (1 shared by all, 2 by its creating organisation, 3 by allocation, as the callers read them).
namespace Kingdee.BOS.Core.Metadata
{
    public enum Enu_BaseDataStrategyType
    {
        NO_STRATEGY = 0,
        Share = 1,
        CreateOrg = 2,
        Allocate = 3,
        AllTimeOrg = 4,
        UserAllTimeOrg = 5,
        LineRole = 6
    }
}
