// Stand-in for the platform's Kingdee.BOS.Core.DependencyRules.RowModel.DynamicRowModel: one row of an entity that an expression is evaluated against.
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DependencyRules.RowModel
{
    public class DynamicRowModel
    {
        public DynamicRowModel(string entityKey, IDynamicFormModel model)
        {
            this.EntityKey = entityKey;
            this.Model = model;
            this.BusinessInfo = model == null ? null : model.BusinessInfo;
        }

        public DynamicRowModel(string entityKey, BusinessInfo businessInfo)
        {
            this.EntityKey = entityKey;
            this.BusinessInfo = businessInfo;
        }

        public string EntityKey { get; private set; }

        public IDynamicFormModel Model { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public DynamicObject DataEntity { get; private set; }

        public int RowIndex { get; private set; }

        public DynamicObject ActiveObject
        {
            get { return this.DataEntity; }
        }

        // Set by a write-back, which changes source rows through this model.
        public bool IsWriteBack { get; set; }

        // The field's value on the row or on the parent that holds it.
        public object GetFieldValue(string fieldKey)
        {
            Field field = this.BusinessInfo == null ? null : this.BusinessInfo.GetField(fieldKey);
            DynamicObject row = this.HolderOf(field);
            return row == null ? null : field.DynamicProperty.GetValue(row);
        }

        public void SetFieldValue(string fieldKey, object value)
        {
            Field field = this.BusinessInfo == null ? null : this.BusinessInfo.GetField(fieldKey);
            DynamicObject row = this.HolderOf(field);
            if (row != null)
            {
                field.DynamicProperty.SetValue(row, value);
            }
        }

        private DynamicObject HolderOf(Field field)
        {
            if (field == null || field.DynamicProperty == null)
            {
                return null;
            }
            DynamicObject row = this.DataEntity;
            while (row != null && !row.DynamicObjectType.Properties.Contains(field.DynamicProperty.Name))
            {
                row = row.Parent as DynamicObject;
            }
            return row;
        }

        public void SetRowContext(DynamicObject dataEntity)
        {
            this.SetRowContext(dataEntity, -1);
        }

        public void SetRowContext(DynamicObject dataEntity, int rowIndex)
        {
            this.DataEntity = dataEntity;
            this.RowIndex = rowIndex;
        }

        // A base-data field gives its id. The row or one of its parents holds the value.
        public object GetFieldSimpleValue(string fieldKey)
        {
            Field field = this.BusinessInfo == null ? null : this.BusinessInfo.GetField(fieldKey);
            if (field == null)
            {
                return null;
            }
            BaseDataField baseDataField = field as BaseDataField;
            DynamicProperty property = baseDataField != null && baseDataField.RefIDDynamicProperty != null ? baseDataField.RefIDDynamicProperty : field.DynamicProperty;
            DynamicObject row = this.DataEntity;
            while (row != null && property != null && !row.DynamicObjectType.Properties.Contains(property.Name))
            {
                row = row.Parent as DynamicObject;
            }
            return row == null || property == null ? null : property.GetValue(row);
        }
    }
}
