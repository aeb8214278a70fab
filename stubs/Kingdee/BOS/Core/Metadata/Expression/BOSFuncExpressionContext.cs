// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Expression.BOSFuncExpressionContext: an expression context that also knows the active form and row (ActiveInfo, ActiveObject) and the function library.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Scripting;

namespace Kingdee.BOS.Core.Metadata.Expression
{
    public class BOSFuncExpressionContext : BOSExpressionContext
    {
        public BOSFuncExpressionContext(Context ctx, object activeInfo, FunctionManage funcLib)
            : base(ctx)
        {
            this.ActiveInfo = activeInfo as IDictionary<string, object>;
            this.FuncLib = funcLib;
        }

        public IDictionary<string, object> ActiveInfo { get; private set; }

        public FunctionManage FuncLib { get; private set; }

        // A name no field answers to may be one of the active entries.
        public override bool TryGetValue(string name, out object value)
        {
            if (base.TryGetValue(name, out value))
            {
                return true;
            }
            return this.ActiveInfo != null && this.ActiveInfo.TryGetValue(name, out value);
        }
    }
}
