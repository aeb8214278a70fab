// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.ConditionValidation: a rule given as a condition expression on the rows.
using Kingdee.BOS.Scripting;

namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class ConditionValidation : AbstractValidation
    {
        public LocaleValue ErrorMessage { get; set; } = new LocaleValue();

        // True: a row is wrong when the expression holds; false: when it does not.
        public bool ErrorWhenExpressIsTrue { get; set; }

        // The expression the rows are checked with.
        public BOSExpression BosExpression
        {
            get { return new BOSExpression(this.Express, ExpressionKind.Formula); }
        }
    }
}
