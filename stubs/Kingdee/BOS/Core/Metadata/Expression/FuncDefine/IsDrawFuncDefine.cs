// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Expression.FuncDefine.IsDrawFuncDefine: the expression function telling whether a row was drawn into another bill.
namespace Kingdee.BOS.Core.Metadata.Expression.FuncDefine
{
    public class IsDrawFuncDefine
    {
        // The parameters name ActiveInfo (the BusinessInfo) and ActiveObject (the row).
        public IsDrawFuncDefine(object parameter)
        {
            this.Parameter = parameter;
        }

        public object Parameter { get; private set; }

        public object GetFuncDefine()
        {
            throw new System.NotSupportedException("stand-in: IsDrawFuncDefine.GetFuncDefine");
        }
    }
}
