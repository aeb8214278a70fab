// Stand-in for the platform's Kingdee.BOS.Core.Util.ThirdSystemUtil: calls to the third-party mobile platforms, which no machine here reaches.
using Kingdee.BOS.BusinessEntity.ThirdSystem;
using Kingdee.BOS.BusinessEntity.YunZhiJia;

namespace Kingdee.BOS.Core.Util
{
    public static class ThirdSystemUtil
    {
        public static XTResultData<ThirdSysUserInfo> GetThirdUserInfo(ThirdSysUserRequest param)
        {
            return new XTResultData<ThirdSysUserInfo> { success = false, message = "third-party platform unreachable" };
        }
    }
}
