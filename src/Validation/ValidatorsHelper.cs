/*
 * Builds the budget control validator for a submit or audit operation, driven by a system
 * parameter object. The parameter must switch budget control on and list an entry whose object
 * type equals the operation's form id. That entry's flag for the running operation must also be
 * set. Only then is the configured class name resolved, instantiated and bound to the first
 * entity; in every other case null is returned.
 */
using System;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 根据动态元数据获取对应的检测器助手
    /// </summary>
    internal class ValidatorsHelper
    {
        /// <summary>
        /// 预算占用检测
        /// </summary>
        /// <param name="opreration">服务操作对象</param>
        /// <returns>预算占用检测</returns>
        internal static AbstractValidator GetBudgetCtrlValidator(AbstractOprerationService opreration)
        {
            AbstractValidator abstractValidator = null;
            var paraService = ServiceHelper.GetService<ISystemParameterService>();
            var configDy = paraService.Load(opreration.Ctx, 0, 0, "BM_BudgetConfig", 0, true);
            if (configDy != null && Convert.ToBoolean(configDy["BudgetCtrl"]))
            {
                var formId = opreration.BusinessInfo.GetForm().Id;
                var entitys = configDy["Entity"] as DynamicObjectCollection;
                // Only the first entry for the form id is used, and an entry with a null object
                // type never matches.
                var entity = entitys
                    .Where(t => t["ObjectType"] != null && t["ObjectType"].ToString() == formId)
                    .FirstOrDefault();
                // && binds tighter than ||, so this means submit with Submit set, or audit with
                // Audit set. Any other operation id returns null.
                if (entity != null &&
                    (opreration.FormOperation.OperationId == FormOperation.Operation_Submit &&
                     Convert.ToBoolean(entity["Submit"])
                     || opreration.FormOperation.OperationId == FormOperation.Operation_Audit &&
                     Convert.ToBoolean(entity["Audit"])))
                {
                    // The class name is read from the parameter object itself, not from the
                    // matched entry, so every form uses the same class.
                    var className = Convert.ToString(configDy["ClassName"]);
                    var ress = TypesContainer.GetOrRegister(className);
                    // CreateInstance needs a public parameterless constructor. The type check
                    // below rejects any instance that does not derive from AbstractValidator.
                    var obj = Activator.CreateInstance(ress);
                    if (!(obj is AbstractValidator))
                    {
                        throw new ApplicationException(ResManager.LoadKDString("检测对象的解析类不正确，不是继承自AbstractValidator", "002002000003409", SubSystemType.BASE));
                    }

                    abstractValidator = (AbstractValidator)obj;
                    // The validator is bound to entity index 0 of the operation's business info.
                    abstractValidator.EntityKey = opreration.BusinessInfo.GetEntity(0).Key;
                }
            }

            return abstractValidator;
        }
    }
}
