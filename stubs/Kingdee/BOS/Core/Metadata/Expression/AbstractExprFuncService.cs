// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Expression.AbstractExprFuncService: the base of the expression function service the application server registers.
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.Metadata.Expression
{
    public abstract class AbstractExprFuncService : IExprFuncService
    {
        public abstract bool IsPush(IDynamicFormModel model, BusinessInfo info, IBOSDynamicRow activeRow);

        public abstract object GetParamter(Context ctx, long orgId, long acctBookId, string parameterObjId, string parameterName);

        public abstract object GetBillTypeParameter(Context ctx, BusinessInfo businessInfo, string billtypeid);

        public abstract object GetBillTypeParameter(Context ctx, string paramFormId, string billtypeid);

        public abstract bool IsFloadUnitConvert(Context ctx, long materialId, long sourceUnitId, long targetUnitId);

        public abstract string GetAcronym(Context ctx, string inputStr);

        public abstract object GetBaseDataPKValue(Context ctx, string formId, string number, long orgId, string assistantPid);
    }
}
