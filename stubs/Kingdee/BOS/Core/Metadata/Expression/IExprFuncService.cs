// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Expression.IExprFuncService: the server-side work behind expression functions (parameters, flows, unit conversion, acronyms, base data).
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.Metadata.Expression
{
    public interface IExprFuncService
    {
        bool IsPush(IDynamicFormModel model, BusinessInfo info, IBOSDynamicRow activeRow);

        object GetParamter(Context ctx, long orgId, long acctBookId, string parameterObjId, string parameterName);

        object GetBillTypeParameter(Context ctx, BusinessInfo businessInfo, string billtypeid);

        object GetBillTypeParameter(Context ctx, string paramFormId, string billtypeid);

        bool IsFloadUnitConvert(Context ctx, long materialId, long sourceUnitId, long targetUnitId);

        string GetAcronym(Context ctx, string inputStr);

        object GetBaseDataPKValue(Context ctx, string formId, string number, long orgId, string assistantPid);
    }
}
