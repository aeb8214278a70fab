/*
 * Chooses a display formatter from a warning variable type. Date, amount, count, float and long
 * date-time types each get their own formatter, and any other type gets the pass-through one. Only
 * the amount formatter uses lcid, which is applied through SetLCID before the formatter is
 * returned.
 */
using Kingdee.BOS.Core.Warn.LlightApp;

namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    /// <summary>
    /// 轻应用集字段值格式化工厂 
    /// </summary>
    public class LAppStyleValueFormatterFactory
    {
        public static ILAppStyleValueFormatter Create(WarnVariableType warnVariableType, int lcid)
        {
            switch (warnVariableType)
            {
                case WarnVariableType.DateTime:
                    return new ShortDateTimeValueFormat();
                case WarnVariableType.Amount:
                    var amountFormatter = new AmountValueFormatter();
                    amountFormatter.SetLCID(lcid);
                    return amountFormatter;
                case WarnVariableType.Count:
                    return new CountValueFormatter();
                case WarnVariableType.Float:
                    return new FloatValueFormatter();
                case WarnVariableType.LongDateTime:
                    return new LongDateTimeValueFormatter();
                default:
                    return new EmptyValueFormatter();
            }
        }
    }
}
