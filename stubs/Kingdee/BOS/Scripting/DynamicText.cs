// Stand-in for the platform's Kingdee.BOS.Scripting.DynamicText: a text with names in braces ({FBillNo}) that are replaced by their values.
using System;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.Scripting
{
    public class DynamicText
    {
        private static readonly Regex Names = new Regex(@"\{([^{}]+)\}");

        public DynamicText(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }

        // A name the context does not know is left as it is.
        public string Parse(ExpressionContext context)
        {
            return Names.Replace(this.Text ?? string.Empty, m =>
            {
                object value;
                return context != null && context.TryGetValue(m.Groups[1].Value.Trim(), out value) ? Convert.ToString(value) : m.Value;
            });
        }
    }
}
