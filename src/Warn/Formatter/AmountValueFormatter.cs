/*
 * Amount formatter for light-app display values. Format turns anything that parses as a decimal
 * into a grouped string with two decimals and passes other values through. The LCID set by SetLCID
 * is handed to GetFormatString, which returns the same pattern whatever the locale.
 */
namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    public class AmountValueFormatter : ILAppStyleValueFormatter
    {
        public AmountValueFormatter()
        {
            this.LCID = 0x804;
        }

        public object Format(object val)
        {
            if (val == null)
            {
                return val;
            }
            decimal result = 0M;
            if (decimal.TryParse(val.ToString(), out result))
            {
                // Parsing and formatting follow the current thread culture, so under en-US
                // "1234.5" becomes "1,234.50"; null returns null, and "abc" comes back unchanged.
                return string.Format(GetFormatString(this.LCID), result);
            }
            return val;
        }

        public static string GetAmountFormat(decimal dec, int lcid = 0x804)
        {
            return string.Format(GetFormatString(lcid), dec);
        }

        public static string GetFormatString(int lcid = 0x804)
        {
            return "{0:N2}";
        }

        public static string GetFormatStringOld(int lcid = 0x804)
        {
            if (lcid == 0x804)
            {
                return "￥{0:N2}";
            }
            if (lcid == 0x409)
            {
                return "${0:N2}";
            }
            if (lcid == 0xc04)
            {
                return "${0:N2}";
            }
            return "￥{0:N2}";
        }

        public void SetLCID(int lcid)
        {
            this.LCID = lcid;
        }

        public int LCID { get; private set; }
    }
}
