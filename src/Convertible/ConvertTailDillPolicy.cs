/*
 * Conversion policy for a ConvertTailDiffPolicyElement. In both the creating and the drawing
 * phase, it first lets the base policy add its units and then appends a TailDiffAction unit
 * followed by a TailDiffParameterAction unit.
 */
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata.ConvertElement;

using Kingdee.BOS.App.Core.Convertible.TailDiffPolicy;

namespace Kingdee.BOS.App.Core.Convertible
{
    internal class ConvertTailDillPolicy : ConvertPolicy<ConvertTailDiffPolicyElement>
    {
        public ConvertTailDillPolicy(ConvertTailDiffPolicyElement ele) : base(ele) { }

        protected override void OnCreating(LogicalUnitCollection units)
        {
            base.OnCreating(units);
            units.Add(CreateLogicalUnit<TailDiffAction>());
            units.Add(CreateLogicalUnit<TailDiffParameterAction>());
        }

        protected override void OnDrawing(LogicalUnitCollection units)
        {
            base.OnDrawing(units);
            units.Add(CreateLogicalUnit<TailDiffAction>());
            units.Add(CreateLogicalUnit<TailDiffParameterAction>());
        }
    }
}
