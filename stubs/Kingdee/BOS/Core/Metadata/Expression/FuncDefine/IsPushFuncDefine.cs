// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Expression.FuncDefine.IsPushFuncDefine: the expression function telling whether a row was pushed down.
namespace Kingdee.BOS.Core.Metadata.Expression.FuncDefine
{
    public class IsPushFuncDefine
    {
        // The parameters name ActiveInfo (the BusinessInfo) and ActiveObject (the row).
        public IsPushFuncDefine(object parameter)
        {
            this.Parameter = parameter;
        }

        public object Parameter { get; private set; }

        public object GetFuncDefine()
        {
            throw new System.NotSupportedException("stand-in: IsPushFuncDefine.GetFuncDefine");
        }
    }
}
