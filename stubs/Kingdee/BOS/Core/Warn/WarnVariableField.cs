// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnVariableField: a field whose value an alert reads from each data row.
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn
{
    public class WarnVariableField
    {
        private string fieldName;
        private string selectFieldName;

        public WarnVariableField(string field)
        {
            this.Field = field;
            this.Key = field;
        }

        public WarnVariableField(Field formField) : this(formField == null ? null : formField.Key)
        {
            this.FormField = formField;
        }

        public WarnVariableField(string id, string field) : this(field)
        {
            this.Id = id;
        }

        public WarnVariableField(string id, string field, string key) : this(id, field)
        {
            this.Key = key;
        }

        public string Id { get; set; }

        public string Field { get; set; }

        public string Key { get; set; }

        public string FieldName
        {
            get { return this.fieldName ?? this.Field; }
            set { this.fieldName = value; }
        }

        public string SelectFieldName
        {
            get { return this.selectFieldName ?? this.FieldName; }
            set { this.selectFieldName = value; }
        }

        public Field FormField { get; set; }

        public WarnMessageVeriable MessageVeriable { get; set; }

        public WarnVariableType WarnVariableType { get; set; }

        public bool IsSum { get; set; }

        public bool IsCount { get; set; }

        public override string ToString()
        {
            return this.Field;
        }
    }
}
