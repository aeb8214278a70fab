/*
 * Requires a password to contain at least one digit, at least one ASCII letter and at least one
 * character from a fixed special set. Each requirement has its own flag, and all flags are on by
 * default. The checks run in that order, and the first missing class ends the call with that
 * class's message; a password that passes every enabled check succeeds.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.PasswordPolicer
{
    internal class NormalPasswordPolicer : IPasswordPolicer
    {
        private const string NUMBERSPATTERN = @"[0-9]";
        private const string CHARACTERSPATTERN = @"[A-Za-z]";
        /// <summary>
        /// This string is not used as a regex. Each of its characters is looked for literally on
        /// its own, so the doubled braces only repeat a candidate, and the doubled quote at the end
        /// of this verbatim string is a single double-quote character.
        /// </summary>
        private const string SPECIALCHARSPATTERN = @"!@#$%^&*()_-+\:：;；?？/《》<>,，.。|`~{{}}[【】]'‘”“""";
    
        public bool NumCheck { get; set; }
        public bool CharCheck { get; set; }
        public bool SpecCheck { get; set; }
        
        public NormalPasswordPolicer()
        {
            this.NumCheck = true;
            this.CharCheck = true;
            this.SpecCheck = true;
        }

        public NormalPasswordPolicer(bool numCheck, bool charCheck, bool specCheck)
        {
            this.NumCheck = numCheck;
            this.CharCheck = charCheck;
            this.SpecCheck = specCheck;
        }

        public ResultInfo VerifyPassword(Context ctx, string password)
        {
            ResultInfo result = new ResultInfo();
            result.Successful = true;
            // IsMatch finds a match anywhere in the string, so one digit is enough; for example,
            // "abc1!" passes this check, the letter check and the special-character check.
            if (this.NumCheck && !Regex.IsMatch(password, NUMBERSPATTERN))
            {
                result.Message = ResManager.LoadKDString("密码没有包含数字", "002002030002200", SubSystemType.BOS);
                result.Successful = false;
                return result;
            }
            if (this.CharCheck && !Regex.IsMatch(password, CHARACTERSPATTERN))
            {
                result.Message = ResManager.LoadKDString("密码没有包含字母", "00215132030035000", SubSystemType.BOS);
                result.Successful = false;
                return result;
            }
            if (this.SpecCheck)
            {
                bool hasSpec = false;
                foreach (var c in SPECIALCHARSPATTERN)
                {
                    if (password.Contains(c.ToString()))
                    {
                        hasSpec = true;
                        break;
                    }
                }
                if (!hasSpec)
                {
                    result.Successful = false;
                    result.Message = ResManager.LoadKDString("密码没有包含特殊字符", "002002030002203", SubSystemType.BOS);
                    return result;
                }
            }
            return result;
        }
    }
}
