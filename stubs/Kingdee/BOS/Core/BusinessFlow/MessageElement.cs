// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.MessageElement: the message a flow-chart line sends, and to whom (user and role members).
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Scripting;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class MessageElement : Element
    {
        public List<object> Receivers { get; set; } = new List<object>();

        public MessageText Title { get; set; } = new MessageText();

        public MessageText Content { get; set; } = new MessageText();

        // A text of the message, given as an expression (a constant text with names in braces).
        public class MessageText
        {
            public Kingdee.BOS.Scripting.Expression Expression { get; set; } = new ConstExpression(string.Empty);

            // The constant text, as the chart stores it.
            public string Text
            {
                get { return System.Convert.ToString(((ConstExpression)this.Expression).ConstStorage.GetValue()); }
                set { this.Expression = new ConstExpression(value); }
            }
        }
    }
}
