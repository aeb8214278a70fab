// Stand-in for the platform's Kingdee.BOS.Core.DependencyRules.ConvertBaseDataField: a base data field of the source rows in a formula: its value is the field's column, a property (FMaterialId.FNumber) the column of that dotted key.
using System.Dynamic;

namespace Kingdee.BOS.Core.DependencyRules
{
    public class ConvertBaseDataField : System.Dynamic.DynamicObject
    {
        private readonly ConvertDynamicRows _rows;

        private readonly string _key;

        public ConvertBaseDataField(ConvertDynamicRows rows, string key)
        {
            this._rows = rows;
            this._key = key;
        }

        public object GetValue()
        {
            object value;
            return this._rows.TryGetColumn(this._key, out value) ? value : null;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return this._rows.TryGetColumn(this._key + "." + binder.Name, out result);
        }

        public override string ToString()
        {
            object value = this.GetValue();
            return value == null ? string.Empty : value.ToString();
        }
    }
}
