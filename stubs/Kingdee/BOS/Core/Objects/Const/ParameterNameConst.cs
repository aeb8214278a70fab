// Stand-in for the platform's Kingdee.BOS.Core.Objects.Const.ParameterNameConst: property names of the platform configuration (BOS_PlatformConfig).
namespace Kingdee.BOS.Core.Objects.Const
{
    public static class ParameterNameConst
    {
        public const string UploadWhiteList = "UploadWhiteList";

        public const string IsEnableBatchControlFlex = "IsEnableBatchControlFlex";
    }
}
