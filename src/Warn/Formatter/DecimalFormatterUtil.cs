/*
 * Re-formats numeric display strings to a given number of decimals, parsing only when the number
 * of characters after the point differs from decimalDigits.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    public class DecimalFormatterUtil
    {
        public static string FormatDisplayValue(string value, int decimalDigits, bool isDisplayByReallyPrecision = false)
        {
            string dValue = value;
            //是携带数字的字符串
            if (value.Trim().Length != 0 && (value.Length - value.IndexOf(".") - 1) != decimalDigits)
            {
                value = value.Replace(",", "");
                decimal dNumber = decimal.Parse(value);

                // A decimalDigits of -1, or the flag, keeps up to ten decimals and drops trailing
                // zeros; zero formats to "", which GetReallyPrecisionString turns into "0".
                if (isDisplayByReallyPrecision || decimalDigits == -1)
                {
                    dValue = GetReallyPrecisionString(dNumber.ToString("#.##########"));
                }
                else
                {
                    dValue = string.Format("{0:F" + decimalDigits + "}", dNumber);
                }
            }
            return dValue;
        }

        public static string GetReallyPrecisionString(string strvalue)
        {
            if (strvalue.Length == 0)
                return "0";

            return strvalue;
        }
    }
}
