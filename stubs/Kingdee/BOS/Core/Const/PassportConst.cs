// Stand-in for the platform's Kingdee.BOS.Core.Const.PassportConst: settings of the passport (account) features.
using Kingdee.BOS.Core.Cvp;

namespace Kingdee.BOS.Core.Const
{
    public static class PassportConst
    {
        // The key setting under which base data (public account keys) is encrypted.
        public static CvpCreateSetting GetBASCvpSettion()
        {
            return new CvpCreateSetting
            {
                Id = "BAS_BaseDataEncryptId",
                Name = "BAS_BaseDataEncryptId",
                IsSysPreSet = true,
                IsVisible = false
            };
        }
    }
}
