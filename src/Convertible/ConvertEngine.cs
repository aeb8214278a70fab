/*
 * Runs the three stages of bill conversion: creating pushed bills, working out the upstream filter
 * before drawing, and drawing into a given target bill. Each stage loads its inputs into an
 * OperateOption variable bag and hands that bag to a BusinessPolicyEngine built from the
 * conversion rule's policies. Every public method follows the same order: check arguments, declare
 * the named input and output variable types, write the variables, run the engine for its stage
 * name, then read the result variable back out. The logical units share data through that bag, so
 * a variable name written here must match the name the units bind. When a caller passes an option,
 * that same object is filled, so its variables stay visible to the caller afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.DynamicForm.Operation;

namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// 转换引擎
    /// </summary>
    public class ConvertEngine : AppServerObject
    {
        /// <summary>
        /// The context given to the base is the one written into every stage's variable bag as
        /// "Context".
        /// </summary>
        public ConvertEngine(Context ctx)
            : base(ctx)
        {
        }

        #region 推式接口

        /// <summary>
        /// 创建合并推式下的多张单据
        /// </summary>
        /// <param name="pushArgs">下推参数</param>
        /// <param name="option">选项</param>
        /// <returns>转换后数据集</returns>
        public IEnumerable<Object> OnCreating(PushArgs pushArgs, OperateOption option = null)
        {
            if (pushArgs == null)
            {
                throw new ArgumentNullException("pushArgs");
            }
            if (pushArgs.ConvertRule == null)
            {
                throw new ArgumentNullException("rule");
            }
            // A null or empty selection stops the push before any policy runs; an empty
            // SelectedRows raises ArgumentNullException, the same exception as a null one.
            if (pushArgs.SelectedRows == null || pushArgs.SelectedRows.Count() == 0)
            {
                throw new ArgumentNullException("selectedRows");
            }

            // These names and types are handed to the engine as the stage's input contract, and
            // each key matches a variable set on the option below, so a rename must be made on
            // both sides together.
            Dictionary<String, Type> inputTypes = new Dictionary<String, Type>();
            inputTypes.Add("Context", typeof(Context));
            inputTypes.Add("Rule", typeof(ConvertRuleElement));
            inputTypes.Add("TargetBillTypeId", typeof(String));
            inputTypes.Add("Option", typeof(OperateOption));
            inputTypes.Add("SelectedRows", typeof(IEnumerable<ListSelectedRow>));
            inputTypes.Add("MainOrgID", typeof(Int64));
            inputTypes.Add("EventProxy", typeof(ConvertPlugInProxy));
            inputTypes.Add("ConvertOperationResult", typeof(ConvertOperationResult));
            inputTypes.Add("EntryUpperLimitValue", typeof(Int32));

            // Output contract: PushResult carries the created bills, and ModelProxy the runtime
            // form model that a unit may leave in the bag.
            Dictionary<String, Type> outputTypes = new Dictionary<String, Type>();
            outputTypes.Add("PushResult", typeof(IEnumerable<Object>));
            outputTypes.Add("ConvertOperationResult", typeof(ConvertOperationResult));
            outputTypes.Add("ModelProxy", typeof(Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy));

            // A fresh option is created only when the caller passes none; otherwise the caller's
            // own option is written into, and any of its variables with these names are
            // overwritten.
            OperateOption newOption = OperateOption.Create();
            if (option != null)
            {
                newOption = option;
            }
            newOption.SetVariableValue("Context", Context);
            newOption.SetVariableValue("Rule", pushArgs.ConvertRule);
            newOption.SetVariableValue("TargetBillTypeId", pushArgs.TargetBillTypeId);
            // OperationNumber is not declared in inputTypes; it travels in the bag as the name of
            // the Push operation.
            newOption.SetVariableValue("OperationNumber", FormOperationEnum.Push.ToString());
            // The option stores itself under "Option", so units that bind an Option input receive
            // the same bag the engine is running on.
            newOption.SetVariableValue("Option", newOption);
            newOption.SetVariableValue("SelectedRows", pushArgs.SelectedRows);
            newOption.SetVariableValue("MainOrgID", pushArgs.TargetOrgId);
            // Each call creates its own plug-in proxy instance.
            newOption.SetVariableValue("EventProxy", new ConvertPlugInProxy());
            // Push takes the entry row limit from the caller, whereas both draw stages fix it at
            // 10000.
            newOption.SetVariableValue("EntryUpperLimitValue", pushArgs.EntryUpperLimitValue);

            // Each rule policy builds its runtime policy through CreateConvertPolicy; the query is
            // deferred, so this happens only when the engine enumerates it.
            IEnumerable<IBusinessPolicy> policies = from p in pushArgs.ConvertRule.Policies
                                                    select p.CreateConvertPolicy();
            // The stage name "Creating" matches the OnCreating overrides through which the
            // policies in this document add their logical units.
            BusinessPolicyEngine busiPolicyEngine = new BusinessPolicyEngine(policies, "Creating", inputTypes, outputTypes);
            busiPolicyEngine.Do(newOption);

            #region 释放运行时模型树
            Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy modelProxy = newOption.GetVariableValue<Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy>("ModelProxy");
            if (modelProxy != null)
            {
                modelProxy = null;
            }
            #endregion

            // If no unit set PushResult, an empty array is returned, so callers can enumerate the
            // result without a null check.
            IEnumerable<Object> pushedData = newOption.GetVariableValue<IEnumerable<Object>>("PushResult");
            if (pushedData == null)
            {
                pushedData = new Object[0];
            }

            return pushedData;
        }

        /// <summary>
        /// 单据转换的绘制前服务
        /// 获得数据过滤条件，用在绘制服务之前批量上游数据，从而减少上游数据查询频率
        /// </summary>
        /// <param name="beforeDrawArgs">绘制前参数</param>
        /// <param name="option">选项</param>
        /// <returns>转换绘制前的结果</returns>
        public ConvertBeforeDrawResult OnBeforeDraw(Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.BeforeDrawArgs beforeDrawArgs, OperateOption option = null)
        {
            // This stage works from the target bill alone, so the rule is the only argument
            // checked and no selected rows are needed.
            if (beforeDrawArgs.ConvertRule == null)
            {
                throw new ArgumentNullException("rule");
            }

            Dictionary<String, Type> inputTypes = new Dictionary<String, Type>();
            inputTypes.Add("Context", typeof(Context));
            inputTypes.Add("Rule", typeof(ConvertRuleElement));
            inputTypes.Add("Option", typeof(OperateOption));
            inputTypes.Add("TargetData", typeof(DynamicObject));
            inputTypes.Add("EventProxy", typeof(ConvertPlugInProxy));
            inputTypes.Add("ConvertOperationResult", typeof(ConvertOperationResult));
            inputTypes.Add("EntryUpperLimitValue", typeof(Int32));


            Dictionary<String, Type> outputTypes = new Dictionary<String, Type>();
            // The key keeps the spelling QueryBuilderParemeter because the same name is read back
            // after the run.
            outputTypes.Add("QueryBuilderParemeter", typeof(IEnumerable<Object>));
            outputTypes.Add("ConvertOperationResult", typeof(ConvertOperationResult));
            outputTypes.Add("ModelProxy", typeof(Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy));

            OperateOption newOption = OperateOption.Create();
            if (option != null)
            {
                newOption = option;
            }
            newOption.SetVariableValue("Context", Context);
            newOption.SetVariableValue("Rule", beforeDrawArgs.ConvertRule);
            // Both draw stages label the operation GetUpstreamSourceData rather than Push.
            newOption.SetVariableValue("OperationNumber", Kingdee.BOS.Core.DynamicForm.FormOperationEnum.GetUpstreamSourceData.ToString());
            newOption.SetVariableValue("Option", newOption);
            newOption.SetVariableValue("TargetData", beforeDrawArgs.TargetDataObject);
            newOption.SetVariableValue("EventProxy", new ConvertPlugInProxy());
            //初始化一个较大的值，限制单据体行数
            newOption.SetVariableValue("EntryUpperLimitValue", 10000);

            //执行业务策略中的Action对象，调用OnBeforeDraw方法
            IEnumerable<IBusinessPolicy> policies = from p in beforeDrawArgs.ConvertRule.Policies
                                                    select p.CreateConvertPolicy();
            // "BeforeDraw" runs the units added by the policies' OnBeforeDraw overrides, for
            // example the filter policy's FilterDefaultAction.
            BusinessPolicyEngine busiPolicyEngine = new BusinessPolicyEngine(policies, "BeforeDraw", inputTypes, outputTypes);
            busiPolicyEngine.Do(newOption);

            #region 释放运行时模型树
            Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy modelProxy = newOption.GetVariableValue<Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy>("ModelProxy");
            if (modelProxy != null)
            {
                modelProxy = null;
            }
            #endregion

            // Of the query parameters the units produce, only FilterClauseWihtKey is carried into
            // the result.
            QueryBuilderParemeter drawArgs = newOption.GetVariableValue<QueryBuilderParemeter>("QueryBuilderParemeter");

            return new ConvertBeforeDrawResult()
            {
                FilterClauseWihtKey = drawArgs.FilterClauseWihtKey
            };
        }

        /// <summary>
        /// 执行绘制服务，绘制新单据(BOS下游单据使用)
        /// </summary>
        /// <param name="drawArgs">绘制参数</param>
        /// <param name="option">数据操作控制参数</param>
        /// <returns>绘制后的结果</returns>
        public DynamicObject OnDrawing(DrawArgs drawArgs, OperateOption option = null)
        {
            if (drawArgs.ConvertRule == null)
            {
                throw new ArgumentNullException("rule");
            }

            Dictionary<String, Type> inputTypes = new Dictionary<String, Type>();
            inputTypes.Add("Context", typeof(Context));
            inputTypes.Add("Rule", typeof(ConvertRuleElement));
            inputTypes.Add("Option", typeof(OperateOption));
            inputTypes.Add("TargetData", typeof(DynamicObject));
            inputTypes.Add("SelectedRows", typeof(IEnumerable<ListSelectedRow>));
            inputTypes.Add("ConvertFilter", typeof(String));
            inputTypes.Add("EventProxy", typeof(ConvertPlugInProxy));
            // AfterFilterByFlow is declared as a Boolean input so that units can bind the value
            // set below.
            inputTypes.Add("AfterFilterByFlow", typeof(Boolean));
            inputTypes.Add("ConvertOperationResult", typeof(ConvertOperationResult));
            inputTypes.Add("EntryUpperLimitValue", typeof(Int32));

            Dictionary<String, Type> outputTypes = new Dictionary<String, Type>();
            outputTypes.Add("DrawResult", typeof(Object));
            outputTypes.Add("ConvertOperationResult", typeof(ConvertOperationResult));
            outputTypes.Add("ModelProxy", typeof(Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy));


            OperateOption newOption = OperateOption.Create();
            if (option != null)
            {
                newOption = option;
            }
            newOption.SetVariableValue("Context", Context);
            newOption.SetVariableValue("Rule", drawArgs.ConvertRule);
            newOption.SetVariableValue("OperationNumber", Kingdee.BOS.Core.DynamicForm.FormOperationEnum.GetUpstreamSourceData.ToString());
            newOption.SetVariableValue("Option", newOption);
            newOption.SetVariableValue("TargetData", drawArgs.TargetDataObject);
            newOption.SetVariableValue("SelectedRows", drawArgs.SelectedRows);
            // The caller's filter string is handed to the units under ConvertFilter.
            newOption.SetVariableValue("ConvertFilter", drawArgs.ConvertFilter);
            newOption.SetVariableValue("EventProxy", new ConvertPlugInProxy());
            // Drawing always runs with AfterFilterByFlow set to true.
            newOption.SetVariableValue("AfterFilterByFlow", true);
            //初始化一个较大的值，限制单据体行数
            newOption.SetVariableValue("EntryUpperLimitValue", 10000);
            
            IEnumerable<IBusinessPolicy> policies = from p in drawArgs.ConvertRule.Policies
                                                    select p.CreateConvertPolicy();
            // "Drawing" runs the units added in OnDrawing, such as AddDrawFilter and
            // ExecuteFormBusinessAction from the policies in this document.
            BusinessPolicyEngine busiPolicyEngine = new BusinessPolicyEngine(policies, "Drawing", inputTypes, outputTypes);
            busiPolicyEngine.Do(newOption);

            #region 释放运行时模型树
            Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy modelProxy = newOption.GetVariableValue<Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy>("ModelProxy");
            if (modelProxy != null)
            {
                modelProxy = null;
            }
            #endregion

            // DrawResult is declared as Object; the as-cast yields null when the value is absent
            // or is not a DynamicObject, so callers must allow for null.
            return newOption.GetVariableValue<Object>("DrawResult") as DynamicObject;
        }

        #endregion
    }
}
