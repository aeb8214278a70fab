// Stand-in for the platform's Kingdee.BOS.Scripting.BOSExpressionContext: an expression context of a session.
namespace Kingdee.BOS.Scripting
{
    public class BOSExpressionContext : ExpressionContext
    {
        public BOSExpressionContext(Context ctx)
        {
            this.Context = ctx;
        }

        public Context Context { get; private set; }
    }
}
