/*
 * Plugs filter handling into each conversion stage: the creating and before-draw stages each add a
 * FilterDefaultAction unit, while drawing adds AddDrawFilter instead. The units go into the
 * collection the engine supplies for that stage, and the base class keeps the configuration
 * element.
 */
using Kingdee.BOS.App.Core.Convertible.FilterPolicy;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata.ConvertElement;

namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// 单据转换的过滤条件策略，用于构建过滤协议，规定一些符合转换条件的过滤条件
    /// </summary>
    public class ConvertFilterPolicy : ConvertPolicy<ConvertFilterPolicyElement>
    {
        public ConvertFilterPolicy(ConvertFilterPolicyElement configuration)
            : base(configuration)
        {
        }

        protected override void OnCreating(LogicalUnitCollection actions)
        {
            actions.Add(this.CreateLogicalUnit<FilterDefaultAction>());
        }

        protected override void OnBeforeDraw(LogicalUnitCollection actions)
        {
            actions.Add(this.CreateLogicalUnit<FilterDefaultAction>());
        }

        protected override void OnDrawing(LogicalUnitCollection units)
        {
            units.Add(this.CreateLogicalUnit<AddDrawFilter>());
        }
    }
}
