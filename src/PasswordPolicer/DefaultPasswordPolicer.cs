/*
 * Rejects a password that equals, ignoring case, any entry in a fixed list of default passwords;
 * every other input passes, and the rejection message repeats the value given.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.PasswordPolicer
{
    public class DefaultPasswordPolicer : IPasswordPolicer
    {
        private List<string> defaultPWD = new List<string>() { "888888" };

        public ResultInfo VerifyPassword(Context ctx, string password)
        {
            var result = new ResultInfo();
            // The result starts as a success, so if nothing matches the password passes; the loop
            // stops at the first match.
            result.Successful = true;
            foreach (var pwd in this.defaultPWD)
            {
                if (StringUtils.EqualsIgnoreCase(password, pwd))
                {
                    result.Successful = false;
                    result.Message = string.Format(ResManager.LoadKDString("密码不能为：{0}", "00215132030035024", SubSystemType.BOS), password);
                    break;
                }
            }
            return result;
        }
    }
}
