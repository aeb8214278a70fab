// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.MultiLangTextField: a text field with a value for each language.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class MultiLangTextField : TextField
    {
        public MultiLangTextField()
        {
        }

        public MultiLangTextField(string key)
        {
            this.Key = key;
        }

        // True when every language in use must be filled.
        public bool MustInputAllMultiLang { get; set; }

        // The texts of every language are also found under the property's name with "_L".
        internal override void RegisterDynamicProperty(Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType entityType)
        {
            base.RegisterDynamicProperty(entityType);
            entityType.Properties.AddAlias(this.PropertyName + "_L", this.DynamicProperty);
        }

        internal override System.Type ValueType
        {
            get { return typeof(LocaleValue); }
        }
    }
}
