/*
 * Pass-through formatter that returns each value unchanged; it is the factory's default choice.
 */
namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    public class EmptyValueFormatter : ILAppStyleValueFormatter
    {
        public object Format(object val)
        {
            return val;
        }
    }
}
