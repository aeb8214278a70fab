/*
 * Turns a DateTime value into a four-digit-year, month and day string joined by hyphens, and
 * returns any other value unchanged.
 */
using System;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    public class ShortDateTimeValueFormat : ILAppStyleValueFormatter
    {
        public object Format(object val)
        {
            if (val is DateTime)
            {
                val = ((DateTime)val).ToString("yyyy-MM-dd");
            }
            return val;
        }
    }
}
