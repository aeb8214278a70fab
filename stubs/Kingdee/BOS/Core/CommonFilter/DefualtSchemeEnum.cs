// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.DefualtSchemeEnum: the FIsDefault flag of a filter scheme.
namespace Kingdee.BOS.Core.CommonFilter
{
    public enum DefualtSchemeEnum
    {
        None = 0,
        Default = 1
    }
}
