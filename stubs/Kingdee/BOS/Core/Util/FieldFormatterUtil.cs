// Stand-in for the platform's Kingdee.BOS.Core.Util.FieldFormatterUtil: formats field values for display and comparison.
namespace Kingdee.BOS.Core.Util
{
    public static class FieldFormatterUtil
    {
        // A number text without the zeros that end its decimals ("1.500" gives "1.5", "2.00" gives "2").
        public static string GetNoZeroString(string number)
        {
            if (string.IsNullOrEmpty(number) || number.IndexOf('.') < 0 || number.IndexOfAny(new[] { 'e', 'E' }) >= 0)
            {
                return number;
            }
            return number.TrimEnd('0').TrimEnd('.');
        }
    }
}
