// Stand-in for the platform's Kingdee.BOS.Core.Const.ConvertConst: the name the log gives a kind of bill conversion (the option's ConvertType).
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Core.Const
{
    public static class ConvertConst
    {
        public static string GetChineseName(string convertType)
        {
            return convertType == "AutoPush" ? ResManager.LoadKDString("自动下推", "ConvertConst_AutoPush") : ResManager.LoadKDString("转换", "ConvertConst_Convert");
        }
    }
}
