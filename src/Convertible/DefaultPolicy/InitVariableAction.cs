/*
 * Prepares a conversion before any source data is read. It picks how target default values are
 * filled, depending on whether a target bill type id was given, and builds the target model proxy
 * with that calculator. It then lets the conversion plug-in react through OnInitVariable and
 * starts an empty filter description list. Last, it sets the rule's take-fail tip flag from the
 * FTakeFailTip system parameter.
 */
using System.Collections.Generic;
using Kingdee.BOS.App.Core.DefaultValueService;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    /// <summary>
    /// 初始化转换变量
    /// </summary>
    public sealed class InitVariableAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }
        /// <summary>
        /// 转换规则
        /// </summary>
        [InputProperty]
        public ConvertRuleElement Rule { get; set; }
        /// <summary>
        ///  目标单类型标识
        /// </summary>
        [InputProperty]
        public string TargetBillTypeId { get; set; }
        /// <summary>
        /// 业务插件对象
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }
        /// <summary>
        /// 源单数据包
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }
        /// <summary>
        /// 目标单数据包
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 单例模型数据代理
        /// </summary>
        [OutputProperty]
        public DynamicFormModelProxy ModelProxy { get; set; }


        /// <summary>
        /// 过滤条件描述
        /// </summary>
        [OutputProperty]
        public List<FilterDescription> FilterDescList { get; set; }

        public override void Do()
        {
            // The calculator is chosen before the model proxy is created because the proxy
            // receives it at construction.
            IDefaultValueCalculator defaultCalculator = null;
            // A null, empty or blank target bill type id falls back to the plain default value
            // calculator; any other value uses the bill-type-based one.
            if (string.IsNullOrWhiteSpace(this.TargetBillTypeId))
            {
                defaultCalculator = new DefaultValueCalculator();
            }
            else
            {
                defaultCalculator = new BillTypeDefaultValue();
            }
            this.ModelProxy = DynamicFormModelHelper.CreateModelProxy(this.Context, this.TargetBusinessInfo, defaultCalculator);

            //注入转换开始事件
            var e = new InitVariableEventArgs(this.Context, this.Rule, this.SourceBusinessInfo, this.TargetBusinessInfo);
            // Plug-ins see the rule and both business infos here, after the model proxy exists.
            this.EventProxy.FireOnInitVariable(e);

            // Always a new, empty list; later steps look in it for the GetAllRecords filter and
            // may get nothing.
            FilterDescList = new List<FilterDescription>();

            // Reset first so the flag stays false whenever the system parameter read returns null.
            this.Configuration.Rule.EnabledTakeFailTip = false;
            // The value is read through SystemParameterService with 0, 0 passed as the second and
            // third arguments; a non-null result is turned into a bool with Object2Bool.
            var takeFailTip = SystemParameterService.GetParamterValue(this.Context, 0, 0, "BF_SystemParameter", "FTakeFailTip", 0);
            if (takeFailTip != null)
            {
                this.Configuration.Rule.EnabledTakeFailTip = takeFailTip.Object2Bool();
            }
        }
    }
}
