/*
 * Registers four default-value function names (GETBILLNUMBER, GETDATE, GETTIME and
 * GETBUSINESSFLOW) against their implementing types in the inherited _functionType table.
 */
using Kingdee.BOS.Cache;
using Kingdee.BOS.Core.DynamicForm.Function;
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.App.Core.DefaultValueService.Function
{
    /// <summary>
    /// 默认值函数装载器。
    /// </summary>
    public class FunctionLoader : AbstractFunctionLoader
    {
        public FunctionLoader()
        {
            _functionType.Add("GETBILLNUMBER", typeof(GetBillNoFunction));
            _functionType.Add("GETDATE", typeof(GetDateFunction));
            _functionType.Add("GETTIME", typeof(GetTimeFunction));
            _functionType.Add("GETBUSINESSFLOW", typeof(GetBusinessFlowFunction));
        }
    }
}
