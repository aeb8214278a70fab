/*
 * Pairs a warn variable field with a value of any type; ValueString gives the value's ToString
 * text, or an empty string when the value is null, so callers can format it without a null check.
 */
using Kingdee.BOS.Core.Warn;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 预警变量字段的值
    /// </summary>
    public class WarnVariableFieldValue
    {
        public WarnVariableFieldValue(WarnVariableField warnVariableField, object value)
        {
            WarnVariableField = warnVariableField;
            Value = value;
        }

        public WarnVariableField WarnVariableField { get; set; }

        public string ValueString
        {
            get
            {
                if (Value != null)
                {
                    return Value.ToString();
                }
                return string.Empty;
            }
        }

        public object Value { get; set; }
    }

}
