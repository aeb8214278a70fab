// Stand-in for the platform's Kingdee.BOS.Util.OperateOptionUtils: named flags of an operation's options, with their defaults.
using System.Collections.Generic;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Util
{
    public static class OperateOptionUtils
    {
        public static bool GetIgnoreWarning(this OperateOption option)
        {
            return Get(option, "IgnoreWarning", false);
        }

        public static void SetIgnoreWarning(this OperateOption option, bool value)
        {
            option.SetVariableValue("IgnoreWarning", value);
        }

        public static bool GetIsThrowValidationInfo(OperateOption option)
        {
            return Get(option, "IsThrowValidationInfo", false);
        }

        public static void SetCacheMetadata(OperateOption option, bool value)
        {
            option.SetVariableValue("CacheMetadata", value);
        }

        public static bool GetValidateFlag(OperateOption option)
        {
            return Get(option, "ValidateFlag", true);
        }

        public static bool GetBOSValidateFlag(OperateOption option)
        {
            return Get(option, "BOSValidateFlag", true);
        }

        public static void SetBOSValidateFlag(OperateOption option, bool value)
        {
            option.SetVariableValue("BOSValidateFlag", value);
        }

        public static bool GetForbidSaveFlexData(OperateOption option)
        {
            return Get(option, "ForbidSaveFlexData", false);
        }

        public static void SetThrowExceptionWhenNotFind(OperateOption option, bool value)
        {
            option.SetVariableValue("ThrowExceptionWhenNotFind", value);
        }

        public static string GetWorkflowSubmitOperation(OperateOption option)
        {
            return Get<string>(option, "WorkflowSubmitOperation", null);
        }

        public static object GetOperationParameter(OperateOption option)
        {
            return Get<object>(option, "OperationParameter", null);
        }

        public static bool GetOnlyValidate(OperateOption option)
        {
            return Get(option, "OnlyValidate", false);
        }

        public static bool GetIsFromImport(OperateOption option)
        {
            return Get(option, "IsFromImport", false);
        }

        public static bool GetIgnoreScopeValidateFlag(OperateOption option)
        {
            return Get(option, "IgnoreScopeValidateFlag", false);
        }

        public static Dictionary<int, string> GetHash256Signatures(OperateOption option)
        {
            return Get<Dictionary<int, string>>(option, "Hash256Signatures", null);
        }

        public static bool GetClearCacheFlag(OperateOption option)
        {
            return Get(option, "ClearCacheFlag", true);
        }

        private static T Get<T>(OperateOption option, string name, T defaultValue)
        {
            return option == null ? defaultValue : option.GetVariableValue(name, defaultValue);
        }
    }
}
