/*
 * Renders DateTime values as "yyyy-MM-dd HH:mm:ss" on a 24-hour clock; every other value, strings
 * included, is returned unchanged.
 */
namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    using System;

    public class LongDateTimeValueFormatter : ILAppStyleValueFormatter
    {
        public object Format(object val)
        {
            if (val is DateTime)
            {
                val = ((DateTime)val).ToString("yyyy-MM-dd HH:mm:ss");
            }
            return val;
        }
    }
}
