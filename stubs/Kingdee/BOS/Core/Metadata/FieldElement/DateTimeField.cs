// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.DateTimeField: a date-time field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class DateTimeField : Field
    {
        // The comparisons a filter offers on the field.
        public System.Collections.Generic.List<Kingdee.BOS.Core.CommonFilter.CompareType> CompareTypeInfo { get; set; } = new System.Collections.Generic.List<Kingdee.BOS.Core.CommonFilter.CompareType>();

        public DateTimeField()
        {
        }

        public DateTimeField(string key)
        {
            this.Key = key;
        }

        internal override System.Type ValueType
        {
            get { return typeof(System.DateTime?); }
        }

        public bool IsUseRegion { get; set; }

        // The field's limits, as date text (a number's MaxDataScope/MinDataScope do not hold dates); blank leaves that side open.
        public string MaxDateScope { get; set; }

        public string MinDateScope { get; set; }

        public override string GetMaxDataScope()
        {
            return this.MaxDateScope;
        }

        public override string GetMinDataScope()
        {
            return this.MinDateScope;
        }
    }
}
