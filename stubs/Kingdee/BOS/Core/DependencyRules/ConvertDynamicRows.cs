// Stand-in for the platform's Kingdee.BOS.Core.DependencyRules.ConvertDynamicRows: the source rows of a conversion as a formula sees them: a field key names the column its alias gives; a base data field comes as a ConvertBaseDataField.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DependencyRules
{
    public class ConvertDynamicRows
    {
        public ConvertDynamicRows(List<DynamicObject> rows, Dictionary<string, string> fieldAlias, BusinessInfo businessInfo)
        {
            this.Rows = rows ?? new List<DynamicObject>();
            this.FieldAlias = fieldAlias ?? new Dictionary<string, string>();
            this.BusinessInfo = businessInfo;
        }

        public List<DynamicObject> Rows { get; private set; }

        public Dictionary<string, string> FieldAlias { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public bool TryGetMember(string name, out object value)
        {
            Field field = this.BusinessInfo == null ? null : this.BusinessInfo.GetField(name);
            if (field is BaseDataField)
            {
                value = new ConvertBaseDataField(this, name);
                return true;
            }
            return this.TryGetColumn(name, out value);
        }

        // The value of the first row in the column of the key (a field key, dotted for a property of a base data field).
        internal bool TryGetColumn(string key, out object value)
        {
            value = null;
            string column;
            if (!this.FieldAlias.TryGetValue(key, out column) || string.IsNullOrEmpty(column))
            {
                column = key;
            }
            DynamicObject row = this.Rows.Count == 0 ? null : this.Rows[0];
            if (row == null || !row.DynamicObjectType.Properties.ContainsKey(column))
            {
                return false;
            }
            value = row[column];
            if (value is System.DBNull)
            {
                value = null;
            }
            return true;
        }
    }
}
