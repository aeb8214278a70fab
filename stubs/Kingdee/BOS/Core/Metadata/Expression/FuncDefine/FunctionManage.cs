// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Expression.FuncDefine.FunctionManage: the library of functions that expressions may call.
namespace Kingdee.BOS.Core.Metadata.Expression.FuncDefine
{
    public class FunctionManage
    {
        public FunctionManage()
        {
        }

        // The library made of the function definitions read from the database.
        public FunctionManage(Kingdee.BOS.Orm.DataEntity.DynamicObject[] elements)
        {
            this.Elements = elements;
        }

        public Kingdee.BOS.Orm.DataEntity.DynamicObject[] Elements { get; private set; }

        // The fields a function of the library needs loaded; false when the library has no such function (it holds none here).
        public bool TryGetFuncPreparePropertys(string funcName, ref System.Collections.Generic.List<string> propertys, FuncParameter parameter)
        {
            return false;
        }
    }
}
