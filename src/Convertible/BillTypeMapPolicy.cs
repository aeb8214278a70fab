/*
 * Configures a bill-type mapping conversion policy from a BillTypeMapPolicyElement. It adds a
 * FilterByBillTypeAction logical unit twice: once when the policy's units are created and once
 * before they are drawn. The drawing stage keeps only the base behaviour.
 */
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.BusinessPolicyModel.LogicalUnitEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw;

namespace Kingdee.BOS.App.Core.Convertible
{
    public class BillTypeMapPolicy : ConvertPolicy<BillTypeMapPolicyElement>
    {
        public BillTypeMapPolicy(BillTypeMapPolicyElement configuration)
            : base(configuration)
        {
        }

        protected override void OnCreating(LogicalUnitCollection units)
        {
            base.OnCreating(units);
            // The filter unit is appended after the base units, so it runs after whatever the base
            // policy registers at this stage.
            units.Add(CreateLogicalUnit<FilterByBillTypeAction>());

        }

        protected override void OnBeforeDraw(LogicalUnitCollection units)
        {
            base.OnBeforeDraw(units);
            // A separate filter unit is created for the before-draw stage and is not shared with
            // the one added in OnCreating.
            units.Add(CreateLogicalUnit<FilterByBillTypeAction>());

        }
        protected override void OnDrawing(LogicalUnitCollection units)
        {
            base.OnDrawing(units);

        }
    }
}
