// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.DecimalField: a decimal number field.
using System;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class DecimalField : Field
    {
        internal override System.Type ValueType
        {
            get { return typeof(decimal); }
        }

        public int FieldScale { get; set; }

        public string SummaryLinkField { get; set; }

        public bool DisplayByReallyPrecision { get; set; }

        public int ZeroShow { get; set; }

        // Whether the value lies outside [MinDataScope, MaxDataScope]; both 0 means no limit.
        public bool CheckScope(object value)
        {
            decimal number;
            if (value == null || (this.MaxDataScope == 0 && this.MinDataScope == 0) || !decimal.TryParse(Convert.ToString(value), out number))
            {
                return false;
            }
            return number < this.MinDataScope || number > this.MaxDataScope;
        }
    }
}
