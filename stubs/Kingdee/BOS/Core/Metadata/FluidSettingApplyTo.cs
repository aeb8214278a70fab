// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FluidSettingApplyTo: whom a fluid form setting applies to (its FAPPLYTO); ALL asks for every kind.
namespace Kingdee.BOS.Core.Metadata
{
    public enum FluidSettingApplyTo
    {
        ALL = 0
    }
}
