/*
 * Formats light-app display values using formatters cached per locale and warning variable type in
 * a static dictionary shared by all callers. FormatDispalyValue resolves the formatter through
 * GetOrAdd, then returns the raw value for field type 106 and the formatted value for any other
 * type.
 */
using Kingdee.BOS.Core.Warn.LlightApp;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    /// <summary>
    /// 轻应用字段值格式化类
    /// </summary>
    public class LightAppStyleFormatterHelper
    {
        /// <summary>
        /// 格式化显示值
        /// </summary>
        /// <param name="displayField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static object FormatDispalyValue(Context ctx, LightAppDisplayField displayField, object val)
        {
            var formatter = GetOrAdd(ctx, displayField);
            if (formatter != null)
            {
                if (displayField.FieldType == 106)
                    return val;
                else
                    return formatter.Format(val);
            }
            else
                return formatter.Format(val);
        }

        private static Dictionary<string, ILAppStyleValueFormatter> _dicFormatters
            = new Dictionary<string, ILAppStyleValueFormatter>();

        private static ILAppStyleValueFormatter GetOrAdd(Context ctx, LightAppDisplayField displayField)
        {
            // The locale falls back from UserLocale to LogLocale to RuntimeConst.LCID_CHS. The key
            // joins it with the type name, for example "1033_Amount", so amount formatters for
            // different locales are cached separately.
            int locale = RuntimeConst.LCID_CHS;
            if (ctx.UserLocale != null)
                locale = ctx.UserLocale.LCID;
            else if (ctx.LogLocale != null)
                locale = ctx.LogLocale.LCID;
            string key = string.Format("{0}_{1}", locale, displayField.WarnVariableType.ToString());
            // The lock covers both the lookup and the insert, so concurrent first calls for one
            // key create a single formatter.
            lock (_dicFormatters)
            if (!_dicFormatters.ContainsKey(key))
            {

                var formatter = LAppStyleValueFormatterFactory.Create(displayField.WarnVariableType, locale);
                _dicFormatters[key] = formatter;
                return formatter;
            }
            else
                return _dicFormatters[key];

        }
    }
}
