/*
 * Attaches the form business service step to bill conversion. For the creating and drawing stages,
 * the base policy adds its units first and ExecuteFormBusinessAction is appended after them.
 * Before-draw adds nothing beyond what the base adds. The configuration element supplies the
 * FormBusinessList that the action reads.
 */
using Kingdee.BOS;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Core.Metadata.ConvertElement;

namespace Kingdee.BOS.App.Core.Convertible
{
    public class ConvertFormBusinessPolicy : ConvertPolicy<ConvertFormBusinessPolicyElement>
    {
        public ConvertFormBusinessPolicy(ConvertFormBusinessPolicyElement configuration)
            : base(configuration)
        {
        }
        protected override void OnCreating(LogicalUnitCollection units)
        {
            base.OnCreating(units);
            units.Add(this.CreateLogicalUnit<ExecuteFormBusinessAction>());
        }

        protected override void OnBeforeDraw(LogicalUnitCollection units)
        {
            base.OnBeforeDraw(units);
        }

        protected override void OnDrawing(LogicalUnitCollection units)
        {
            base.OnDrawing(units);
            units.Add(this.CreateLogicalUnit<ExecuteFormBusinessAction>());
        }
    }
}
