// Stand-in for the platform's Kingdee.BOS.Core.Validation.CompareValue: compares two values, as numbers when both are numbers, else as texts.
using System;
using System.Globalization;

namespace Kingdee.BOS.Core.Validation
{
    public class CompareValue
    {
        public bool Equal(object value1, object value2, int fieldType)
        {
            return Compare(value1, value2) == 0;
        }

        public bool NotEqual(object value1, object value2, int fieldType)
        {
            return Compare(value1, value2) != 0;
        }

        public bool Less(object value1, object value2, int fieldType)
        {
            return Compare(value1, value2) < 0;
        }

        public bool LessOrEqual(object value1, object value2, int fieldType)
        {
            return Compare(value1, value2) <= 0;
        }

        public bool Greater(object value1, object value2, int fieldType)
        {
            return Compare(value1, value2) > 0;
        }

        public bool GreaterOrEqual(object value1, object value2, int fieldType)
        {
            return Compare(value1, value2) >= 0;
        }

        // An empty value counts as 0 beside a number.
        private static int Compare(object value1, object value2)
        {
            decimal d1, d2;
            if (ToDecimal(value1, out d1) && ToDecimal(value2, out d2))
            {
                return d1.CompareTo(d2);
            }
            return string.CompareOrdinal(Convert.ToString(value1, CultureInfo.InvariantCulture) ?? string.Empty, Convert.ToString(value2, CultureInfo.InvariantCulture) ?? string.Empty);
        }

        private static bool ToDecimal(object value, out decimal result)
        {
            result = 0m;
            if (value == null || value is DBNull)
            {
                return true;
            }
            if (value is string || value is DateTime || value is bool)
            {
                return value is string && decimal.TryParse((string)value, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
            }
            try
            {
                result = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
