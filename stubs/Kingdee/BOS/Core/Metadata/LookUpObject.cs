// Stand-in for the platform's Kingdee.BOS.Core.Metadata.LookUpObject: what a look-up field references (form, table and its key columns).
namespace Kingdee.BOS.Core.Metadata
{
    public class LookUpObject : PreInsertData.AbstractPreInsertData
    {
        public override string Id { get; set; }

        public string FormId { get; set; }

        public LocaleValue Name { get; set; } = new LocaleValue();

        public string TableName { get; set; }

        public string PkFieldName { get; set; }

        public string NumberFieldName { get; set; }

        public string NameFieldName { get; set; }

        public string OrgFieldName { get; set; }

        public string MasterIdFieldName { get; set; }

        public Enu_BaseDataStrategyType StrategyType { get; set; }

        public EnumPkFieldType PkFieldType { get; set; }

        public int NameFieldIsLocale { get; set; }

        public LocaleValue Caption { get; set; } = new LocaleValue();

        public LocaleValue NumberFieldCaption { get; set; } = new LocaleValue();

        public string ControllerClass { get; set; }

        public string Version { get; set; }

        public int PermissionControl { get; set; }

        public System.Collections.Generic.List<FieldElement.RefPropertyElement> RefPropertyElements { get; set; } = new System.Collections.Generic.List<FieldElement.RefPropertyElement>();
    }
}
