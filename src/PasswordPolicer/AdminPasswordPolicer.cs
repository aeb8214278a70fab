/*
 * Checks the administrator account's password against the configured password policers and
 * supplies the policy hint for that account. Each public method lets every non-administrator id
 * pass. Each also passes when the app setting _isEnabledAdminPSDPolicy returns the string "false";
 * any other returned value leaves the policy on. Policers come from PasswordPolicerFactory by
 * type. A policer's failure message is copied into the returned ResultInfo, while an exception it
 * throws is only logged, so the check then passes.
 */
namespace Kingdee.BOS.App.Core.PasswordPolicer
{
    using Kingdee.BOS;
    using Kingdee.BOS.BusinessEntity;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.JSON;
    using Kingdee.BOS.Log;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;
    using System;

    internal class AdminPasswordPolicer
    {
        /// <summary>
        /// Runs only the Default policer, so it is a single-stage check.
        /// </summary>
        public static ResultInfo ForceVerifyPassword(Kingdee.BOS.Context ctx, long userId, string password)
        {
            ResultInfo info = new ResultInfo
            {
                Successful = true
            };
            // Only the administrator id is checked: any other id, and zero, returns success at
            // once.
            if ((userId != FormConst.AdministratorID) || (userId == 0L))
            {
                return info;
            }
            if (KDConfiguration.Current.GetAppSettingItemValue("_isEnabledAdminPSDPolicy") == "false")
            {
                return info;
            }
            // When the factory gives back no policer, no rule is applied and the method reports
            // success.
            IPasswordPolicer policer = new PasswordPolicerFactory().Create(PasswordPolicerType.Default);
            if (policer != null)
            {
                try
                {
                    ResultInfo policyResult = policer.VerifyPassword(ctx, password);
                    if (!policyResult.Successful)
                    {
                        info.Message = policyResult.Message;
                        info.Successful = false;
                        return info;
                    }
                }
                catch (Exception exception)
                {
                    // The exception is logged and swallowed, so control falls through and the
                    // method reports success.
                    Logger.Error("BAS", "the admin user psd verify default is error.", exception);
                }
            }
            return info;
        }

        /// <summary>
        /// Successful = false here does not mean a rejected password. It means the administrator
        /// policy applies, and Message carries the localized policy hint. A true result with no
        /// message means there is no hint to show.
        /// </summary>
        public static ResultInfo GetPolicyLabel(long userId)
        {
            ResultInfo info = new ResultInfo
            {
                Successful = true
            };
            if (KDConfiguration.Current.GetAppSettingItemValue("_isEnabledAdminPSDPolicy") == "false")
            {
                return info;
            }
            if (userId != FormConst.AdministratorID)
            {
                return info;
            }
            info.Successful = false;
            // Loads the localized hint by its resource key in the BOS subsystem; no format
            // arguments are used.
            info.Message = ResManager.LoadKDString("请输入8-20位含数字、字母、特殊字符的密码", "00215132030035030", SubSystemType.BOS, new object[0]);
            return info;
        }

        /// <summary>
        /// Runs two stages in order, LengthRequired and then Normal. The first stage that fails
        /// supplies the message and stops the check, so a too-short password never reaches the
        /// Normal policer.
        /// </summary>
        public static ResultInfo VerifyPassword(Kingdee.BOS.Context ctx, long userId, string password)
        {
            ResultInfo info = new ResultInfo
            {
                Successful = true
            };
            if ((userId != FormConst.AdministratorID) || (userId == 0L))
            {
                return info;
            }
            if (KDConfiguration.Current.GetAppSettingItemValue("_isEnabledAdminPSDPolicy") == "false")
            {
                return info;
            }
            PasswordPolicerFactory factory = new PasswordPolicerFactory();
            IPasswordPolicer lengthPolicer = factory.Create(PasswordPolicerType.LengthRequired);
            if (lengthPolicer != null)
            {
                try
                {
                    ResultInfo policyResult = lengthPolicer.VerifyPassword(ctx, password);
                    if (!policyResult.Successful)
                    {
                        info.Message = policyResult.Message;
                        info.Successful = false;
                        return info;
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error("BAS", "the admin user psd verify lenght is error.", exception);
                }
            }
            // Reached when the length stage passed, threw, or had no policer.
            IPasswordPolicer normalPolicer = factory.Create(PasswordPolicerType.Normal);
            if (normalPolicer != null)
            {
                try
                {
                    ResultInfo policyResult = normalPolicer.VerifyPassword(ctx, password);
                    if (!policyResult.Successful)
                    {
                        info.Message = policyResult.Message;
                        info.Successful = false;
                        return info;
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error("BAS", "the admin user psd verify charact is error.", exception);
                }
            }
            return info;
        }
    }
}
