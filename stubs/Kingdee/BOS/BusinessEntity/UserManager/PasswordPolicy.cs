// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.PasswordPolicy: the password policy read from its stored data object.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class PasswordPolicy
    {
        public PasswordPolicy(DynamicObject obj)
        {
            Func<string, object> get = name => obj != null && obj.Contains(name) ? obj[name] : null;
            MinLength = ObjectUtils.Object2Int(get("MinLength"));
            CharTypes = new List<CharacterType>();
            foreach (string part in ObjectUtils.GetString(get("CharTypes")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                CharTypes.Add((CharacterType)int.Parse(part.Trim()));
            }
            DefaultPWD = get("DefaultPWD");
            EnableValid = ObjectUtils.Object2Bool(get("EnableValid"));
            ValidDays = ObjectUtils.Object2Int(get("ValidDays"));
            EnableAlert = ObjectUtils.Object2Bool(get("EnableAlert"));
            AlertDays = ObjectUtils.Object2Int(get("AlertDays"));
            EnableModify = ObjectUtils.Object2Bool(get("EnableModify"));
            ModifyDays = ObjectUtils.Object2Int(get("ModifyDays"));
            EnableModifyAlert = ObjectUtils.Object2Bool(get("EnableModifyAlert"));
            ModifyAlertDays = ObjectUtils.Object2Int(get("ModifyAlertDays"));
            EnableNotRepeat = ObjectUtils.Object2Bool(get("EnableNotRepeat"));
            NotRepeatDays = ObjectUtils.Object2Int(get("NotRepeatDays"));
            EnableErrorLock = ObjectUtils.Object2Bool(get("EnableErrorLock"));
            ErrorLockCount = ObjectUtils.Object2Int(get("ErrorLockCount"));
            EnableAutoUnlock = ObjectUtils.Object2Bool(get("EnableAutoUnlock"));
            HowLongUnlock = ObjectUtils.Object2Int(get("HowLongUnlock"));
            TimeUnit = (TimeUnit)ObjectUtils.Object2Int(get("TimeUnit"));
            EnableSysPWD = ObjectUtils.Object2Bool(get("EnableSysPWD"));
            DisableSysPWD = ObjectUtils.Object2Bool(get("DisableSysPWD"));
            SysPWDCount = ObjectUtils.Object2Int(get("SysPWDCount"));
            IsMandatory = ObjectUtils.Object2Bool(get("IsMandatory"));
        }

        public int MinLength { get; set; }

        public List<CharacterType> CharTypes { get; set; }

        public object DefaultPWD { get; set; }

        public bool EnableValid { get; set; }

        public int ValidDays { get; set; }

        public bool EnableAlert { get; set; }

        public int AlertDays { get; set; }

        public bool EnableModify { get; set; }

        public int ModifyDays { get; set; }

        public bool EnableModifyAlert { get; set; }

        public int ModifyAlertDays { get; set; }

        public bool EnableNotRepeat { get; set; }

        public int NotRepeatDays { get; set; }

        public bool EnableErrorLock { get; set; }

        public int ErrorLockCount { get; set; }

        public bool EnableAutoUnlock { get; set; }

        public int HowLongUnlock { get; set; }

        public TimeUnit TimeUnit { get; set; }

        public bool EnableSysPWD { get; set; }

        public bool DisableSysPWD { get; set; }

        public int SysPWDCount { get; set; }

        public bool IsMandatory { get; set; }
    }
}
