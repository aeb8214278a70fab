/*
 * Checks a password's length against an inclusive range, which defaults to 8 through 20
 * characters. Empty or too-short input fails with a general rule message, too-long input fails
 * with its own message, and anything in range passes.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.PasswordPolicer
{
    internal class LengthRequiredPasswordPolicer : IPasswordPolicer
    {
        public int MaxLength { get; set; }

        public int MinLength { get; set; }

        public LengthRequiredPasswordPolicer()
        {
            this.MaxLength = 20;
            this.MinLength = 8;
        }

        /// <summary>
        /// The arguments are minimum first, then maximum, and the pair is not compared; if the
        /// minimum is above the maximum, every password fails one of the two checks.
        /// </summary>
        public LengthRequiredPasswordPolicer(int minLength, int maxLength)
        {
            this.MaxLength = maxLength;
            this.MinLength = minLength;
        }

        public ResultInfo VerifyPassword(Context ctx, string password)
        {
            ResultInfo result = new ResultInfo();
            // The empty test comes before any length read. With the defaults, a 7-character
            // password fails here and an 8-character one passes, because the bounds are inclusive.
            if (StringUtils.IsEmpty(password) || password.Length < this.MinLength)
            {
                result.Message = ResManager.LoadKDString("新密码不符合密码规则，请重新输入！", "002002030008092", SubSystemType.BOS);
                result.Successful = false;
                return result;
            }
            if (password.Length > this.MaxLength)
            {
                result.Message = ResManager.LoadKDString("密码长度不能大于20位！", "002002030002194", SubSystemType.BOS);
                result.Successful = false;
                return result;
            }
            result.Successful = true;
            return result;
        }
    }
}
