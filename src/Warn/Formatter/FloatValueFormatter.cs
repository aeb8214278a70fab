/*
 * Formats any value that parses as a decimal with exactly two decimals and at least one integer
 * digit, so ".5" becomes "0.50"; null and non-numeric values pass through.
 */
namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    public class FloatValueFormatter : ILAppStyleValueFormatter
    {
        public object Format(object val)
        {
            if (val == null)
            {
                return val;
            }
            decimal result = 0M;
            if (decimal.TryParse(val.ToString(), out result))
            {
                return result.ToString("#0.00");
            }
            return val;
        }
    }
}
