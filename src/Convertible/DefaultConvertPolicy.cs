/*
 * Builds the unit lists for the three conversion paths of a convert policy configured by a
 * DefaultConvertPolicyElement: creating (push), the step before drawing, and drawing. Each
 * override appends units to the collection it is given, so the order of the Add calls sets their
 * order in that collection. All three paths begin with the same business-info, variable and
 * business-flow units. Only the creating path keeps the base class's units.
 */
namespace Kingdee.BOS.App.Core.Convertible
{
    using Kingdee.BOS.Core.BusinessPolicyModel;
    using Kingdee.BOS.Core.Metadata.ConvertElement;
    using Kingdee.BOS.App.Core.Convertible.DefaultPolicy;
    using Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw;
    using Kingdee.BOS.App.Core.Convertible.DefaultPolicyPush;

    public class DefaultConvertPolicy : ConvertPolicy<DefaultConvertPolicyElement>
    {
        public DefaultConvertPolicy(DefaultConvertPolicyElement configuration)
            : base(configuration)
        {
        }

        
        protected override void OnCreating(LogicalUnitCollection units)
        {
            // Called before the Adds, so any units the base class adds come before the ones below.
            base.OnCreating(units);
            units.Add(this.CreateLogicalUnit<InitBusinessInfoAction>());
            units.Add(this.CreateLogicalUnit<InitVariableAction>());
            units.Add(this.CreateLogicalUnit<InitBusinessFlowAction>());
            units.Add(this.CreateLogicalUnit<GetPushMainOrgIDAction>());
            // Qualified because several imported namespaces are in scope; this selects the
            // DefaultPolicy version, which the draw path also uses.
            units.Add(this.CreateLogicalUnit<DefaultPolicy.QueryBuilderParemeterAction>());
            units.Add(this.CreateLogicalUnit<DefaultPolicy.FilterByFlowAction>());
            units.Add(this.CreateLogicalUnit<InSelectedRowAction>());
            units.Add(this.CreateLogicalUnit<GetSourceDataAction>());
            units.Add(this.CreateLogicalUnit<SetTargetOrgAction>());
            units.Add(this.CreateLogicalUnit<CreateTargetAction>());
            units.Add(this.CreateLogicalUnit<MappingMainOrgAction>());
            units.Add(this.CreateLogicalUnit<FieldMappingAction>());
            units.Add(this.CreateLogicalUnit<FillLinkInfoAction>());
            units.Add(this.CreateLogicalUnit<GetPushResultAction>());
            // Taken from the push namespace and added last, after the result unit.
            units.Add(this.CreateLogicalUnit<DefaultPolicyPush.ValidatePermissionAction>());
        }

       
        /// <summary>
        /// The base method is not called here, so this collection holds only the units listed
        /// below.
        /// </summary>
        protected override void OnBeforeDraw(LogicalUnitCollection units)
        {
            units.Add(this.CreateLogicalUnit<InitBusinessInfoAction>());
            units.Add(this.CreateLogicalUnit<ReadTargetBillTypeIdAction>());
            units.Add(this.CreateLogicalUnit<InitVariableAction>());
            units.Add(this.CreateLogicalUnit<InitBusinessFlowAction>());
            units.Add(this.CreateLogicalUnit<FilterOptionsAction>());
            units.Add(this.CreateLogicalUnit<DrawAgainOptionsAction>());
            units.Add(this.CreateLogicalUnit<ReadTargetMainOrgIdAction>());
            units.Add(this.CreateLogicalUnit<FilterByOrgAction>());
            units.Add(this.CreateLogicalUnit<DefaultPolicy.FilterByFlowAction>());
        }

      
        /// <summary>
        /// This also skips the base method. It reuses the push path's org, mapping and link units,
        /// but swaps in draw-specific source, target and result units and adds a source date check
        /// before the target is built.
        /// </summary>
        protected override void OnDrawing(LogicalUnitCollection units)
        {
            units.Add(this.CreateLogicalUnit<InitBusinessInfoAction>());
            units.Add(this.CreateLogicalUnit<ReadTargetBillTypeIdAction>());
            units.Add(this.CreateLogicalUnit<InitVariableAction>());
            units.Add(this.CreateLogicalUnit<InitBusinessFlowAction>());

            units.Add(this.CreateLogicalUnit<ReadTargetMainOrgIdAction>());
            units.Add(this.CreateLogicalUnit<DefaultPolicy.QueryBuilderParemeterAction>());
            units.Add(this.CreateLogicalUnit<InSelectedRowAction>());
            units.Add(this.CreateLogicalUnit<GetDrawSourceDataAction>());
            units.Add(this.CreateLogicalUnit<SetTargetOrgAction>());
            units.Add(this.CreateLogicalUnit<CheckSourceDrawDate>());
            units.Add(this.CreateLogicalUnit<CreateDrawTargetAction>());
            units.Add(this.CreateLogicalUnit<FieldMappingAction>());
            units.Add(this.CreateLogicalUnit<FillLinkInfoAction>());

            units.Add(this.CreateLogicalUnit<GetDrawResultAction>());
        }
    }
}
