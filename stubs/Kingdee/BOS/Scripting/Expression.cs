// Stand-in for the platform's Kingdee.BOS.Scripting.Expression: a formula the evaluator runs, as a value or as statements.
namespace Kingdee.BOS.Scripting
{
    public abstract class Expression
    {
        internal abstract string Text { get; }

        // Statements (assignments) give no value; they change the names they assign.
        internal abstract bool IsStatement { get; }
    }
}
