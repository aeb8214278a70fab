/*
 * Conversion policy that adds the default sort unit, OrderByDefaultAction, to the unit collection
 * in two phases: when the policy's units are built, and when source bills are drawn. It adds the
 * unit after the base handler runs, so the configured order-by field reaches the conversion query
 * in both phases.
 */
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.App.Core.Convertible.OrderByPolicy;

namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// 排序控制方案
    /// </summary>
    public class ConvertOrderByPolicy : ConvertPolicy<ConvertOrderByPolicyElement>
    {

        public ConvertOrderByPolicy(ConvertOrderByPolicyElement configuration) : base(configuration){}
        

        /// <summary>在方案创建后，并且还没有开始执行转换时。这发生在构造方案的单元集合时</summary>
        protected override void OnCreating(LogicalUnitCollection units)
        {
            base.OnCreating(units);
            units.Add(CreateLogicalUnit<OrderByDefaultAction>());
        }

        /// <summary>在拖单、转换进行前。这发生用户在转单列表界面，选定了要转换的源单时</summary>
        protected override void OnDrawing(LogicalUnitCollection units)
        {
            base.OnDrawing(units);
            units.Add(CreateLogicalUnit<OrderByDefaultAction>());
        }
    }
}
