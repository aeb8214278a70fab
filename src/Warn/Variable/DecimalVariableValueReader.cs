/*
 * Formats numeric field variables for display, rounding to the field's scale and then trimming
 * trailing zeros. The raw value is left to the inherited lookup by select field name. Non-numeric
 * fields go on to the combo reader.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// 数值字段
    /// <remarks>
    ///     区分在引用与非引用
    /// </remarks>
    /// </summary>
    public class DecimalVariableValueReader : AbstractVariableValueReader
    {
        private AbstractVariableValueReader _nextReader = null;
        public DecimalVariableValueReader() {
            // Builds the combo and default readers that follow this one.
            this._nextReader = new ComboFieldVariableValueReader();
        }

        public override AbstractVariableValueReader NextReader
        {
            get
            {
                return this._nextReader;
            }
        }

        /// <summary>
        /// TryGetDisplay
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGetDisplay(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            // The display lookup uses the form field key. A present but null value is returned as
            // null, with success true.
            if (warnRowData.IsExistsField(wsField.FormField.Key))
            {
                val = warnRowData[wsField.FormField.Key];
                if (val != null)
                {
                    val = GetFormatDisplayValue(wsField.FormField as DecimalField, val.ToString(), this.LCID);
                }
                return true;
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 有效性处理
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public override bool IsValid(WarnRowData warnRowData, WarnVariableField wsField) {
            if (wsField.FormField is DecimalField)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 数值类型字段格式化显示
        /// </summary>
        /// <param name="field">字段</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public static string GetFormatDisplayValue(DecimalField field, string value, int lcid = 2052)
        {
            decimal result = 0;
            // Text that does not parse as a decimal is returned untouched.
            if (!decimal.TryParse(value, out result))
            {
                return value;
            }
            string retValue = value;

            // The length check counts the characters after the first "." (the whole length when
            // there is none). Text with exactly two such characters, such as "3.14" or "12", is
            // returned as given.
            if ((value.Trim().Length != 0) && ((((value.Length - value.IndexOf(".")) - 1) != 2)))
            {
                value = value.Replace(",", "");
                int scale = field.FieldScale;
                // Example with scale 2: "5.000" rounds to 5.00 and prints as "5.00", and trimming
                // zeros and then the point gives "5". With scale 4, "1.2300" stays 1.2300 and
                // becomes "1.23".
                decimal retval = decimal.Round(result, scale); ;
                string retstr = retval.ToString();
                // Trimming is done only when the printed number contains a "."; otherwise the
                // original text is kept.
                if (retstr.IndexOf(".") > 0)
                {
                    retValue = retstr.TrimEnd(new char[] { '0' });
                    retValue = retValue.TrimEnd(new char[] { '.' });

                }
            }
            return retValue;
        }

        public static string GetReallyPrecisionString(string strvalue)
        {
            // Empty text becomes "0"; any other text is returned as given.
            if (strvalue.Length == 0)
            {
                return "0";
            }
            return strvalue;

        }

    }
}
