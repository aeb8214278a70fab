using System;

namespace Kingdee.BOS.App.Core.PasswordPolicer
{
    /// <summary>
    /// 密码质量检测类型
    /// </summary>
    [Flags]
    internal enum PasswordPolicerType
    {
        /// <summary>
        /// 长度
        /// </summary>
        LengthRequired = 0x01,

        /// <summary>
        /// 组成成份
        /// </summary>
        Normal = 0x02,

        /// <summary>
        /// 缺省检测
        /// </summary>
        Default = 0x03

    }
}
