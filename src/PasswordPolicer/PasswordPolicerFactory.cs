/*
 * Maps each policy kind to a new instance of its checker with default settings (length 8–20, all
 * three character classes required); any other kind returns null, which callers must handle.
 */
namespace Kingdee.BOS.App.Core.PasswordPolicer
{
    internal class PasswordPolicerFactory
    {
        public IPasswordPolicer Create(PasswordPolicerType passwordPolicyType)
        {
            switch (passwordPolicyType)
            {
                case PasswordPolicerType.LengthRequired:
                    return new LengthRequiredPasswordPolicer();
                case PasswordPolicerType.Normal:
                    return new NormalPasswordPolicer();
                case PasswordPolicerType.Default:
                    return new DefaultPasswordPolicer();
            }
            return null;
        }
    }
}
