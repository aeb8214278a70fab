// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Expression.FuncDefine.FuncParameter: what a function of an expression is asked about.
namespace Kingdee.BOS.Core.Metadata.Expression.FuncDefine
{
    public class FuncParameter
    {
        public BusinessInfo businessInfo { get; set; }
    }
}
