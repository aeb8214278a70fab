/*
 * Implements the expression function hooks of AbstractExprFuncService by forwarding each call to a
 * concrete application service. Each call creates a fresh service object and mostly returns its
 * result unchanged. Only GetAcronym and GetBaseDataPKValue add logic of their own: a lookup over a
 * loaded table, and an early exit on blank input.
 */
using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.Expression;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.App.Core.FloadUnitConvert;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.App.Core.BusinessFlow;

namespace Kingdee.BOS.App.Core.Expression
{
    public class ExprFuncService : AbstractExprFuncService
    {
        /// <summary>
        /// 检查PUSH转换是否允许
        /// </summary>
        public override bool IsPush(IDynamicFormModel model, BusinessInfo info, IBOSDynamicRow activeRow)
        {

            // The key of the entity that owns the active row is passed as the source key, together
            // with that row's data object.
            string sourceKey = activeRow.ActiveTable.Entity.Key;

            IsPushArgs args = new IsPushArgs(info, sourceKey, activeRow.ActiveObject);
            // The flow reader is bound to the model's context, because this override receives no
            // separate context.
            BusinessFlowDataReader flowDataRead = new BusinessFlowDataReader(model.Context);

            return flowDataRead.IsPush(args);

        }

        public override object GetParamter(Context ctx, long orgId, long acctBookId, string parameterObjId, string parameterName)
        {
            SystemParameterService service = new SystemParameterService();
            var value = service.GetParamter(ctx, orgId, acctBookId, parameterObjId, parameterName);

            return value;
        }

        public override object GetBillTypeParameter(Context ctx, BusinessInfo businessInfo, string billtypeid)
        {
            BusinessDataService bds = new BusinessDataService();
            return bds.LoadBillTypePara(ctx, businessInfo, billtypeid);
        }

        /// <summary>
        /// Same lookup as the overload above, but the parameter form is identified by id instead of
        /// by loaded BusinessInfo.
        /// </summary>
        public override object GetBillTypeParameter(Context ctx, string paramFormId, string billtypeid)
        {
            BusinessDataService bds = new BusinessDataService();
            return bds.LoadBillTypePara(ctx, paramFormId, billtypeid);
        }

        public override bool IsFloadUnitConvert(Context ctx, long materialId, long sourceUnitId, long targetUnitId)
        {
            bool isConvert = false;
            //单位换算
            FloadUnitConvertService unitConvertService = new FloadUnitConvertService();
            isConvert = unitConvertService.IsFloadUnitConvert(ctx, materialId, sourceUnitId, targetUnitId);
            return isConvert;
        }
        public override string GetAcronym(Context ctx, string inputStr)
        {
            Acronym.AcronymService acronymService = new Acronym.AcronymService();
            // Loads the whole uncommon-character table on each call and searches it in memory.
            DynamicObjectCollection dycols = acronymService.GetUncommonCharacter(ctx);
            if (dycols == null)
            {
                return string.Empty;
            }
            // Compares the entire input with FCHINESE using case-sensitive ordinal string
            // equality. A two-character input therefore matches only a row holding exactly those
            // two characters. A null inputStr never matches, so the method returns an empty
            // string.
            DynamicObject acronymDYO = dycols.Where(p => Convert.ToString(p["FCHINESE"]).Equals(inputStr)).FirstOrDefault();
            if (acronymDYO != null)
            {
                return Convert.ToString(acronymDYO["FACRONYM"]);
            }
            return string.Empty;
        }

        public override object GetBaseDataPKValue(Context ctx, string formId, string number, long orgId, string assistantPid)
        {
            // 因不合法的字典项导致获取主键时执行的空白或空字符串参数，则不需执行。
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(number))
            {
                return null;
            }
            BaseDataService baseDataService = new BaseDataService();
            var pkId = baseDataService.GetBaseDataPkIdByNumber(ctx, formId, number, orgId, assistantPid);

            return pkId;

        }
    }
}
