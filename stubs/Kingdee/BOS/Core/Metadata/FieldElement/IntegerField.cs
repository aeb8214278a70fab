// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.IntegerField: an integer field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class IntegerField : Field
    {
        public IntegerField()
        {
        }

        public IntegerField(string key)
        {
            this.Key = key;
        }

        internal override System.Type ValueType
        {
            get { return typeof(int); }
        }
    }
}
