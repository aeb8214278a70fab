// Stand-in for the platform's Kingdee.BOS.Scripting.BOSExpression: a formula text and how it is to be read; the parsers evaluate it.
namespace Kingdee.BOS.Scripting
{
    public class BOSExpression : Expression
    {
        public BOSExpression(string expression, ExpressionKind kind)
            : this(expression, kind, null, true)
        {
        }

        public BOSExpression(string expression, ExpressionKind kind, object funcLib, bool cache)
        {
            this.Expression = expression;
            this.Kind = kind;
            this.FuncLib = funcLib;
        }

        public string Expression { get; private set; }

        public ExpressionKind Kind { get; private set; }

        public object FuncLib { get; private set; }

        internal override string Text
        {
            get { return this.Expression; }
        }

        internal override bool IsStatement
        {
            get { return this.Kind == ExpressionKind.AssignBill || this.Kind == ExpressionKind.Command; }
        }

        public override string ToString()
        {
            return this.Expression;
        }
    }
}
