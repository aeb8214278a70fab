// Stand-in for the platform's Kingdee.BOS.Core.DependencyRules.BOSDynamicRow: a bill row as formulas see it: a name is a field of the row (or of a parent row) or a property of the object; an object value comes wrapped the same way.
using System;
using System.Dynamic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using DataObject = Kingdee.BOS.Orm.DataEntity.DynamicObject;

namespace Kingdee.BOS.Core.DependencyRules
{
    public class BOSDynamicRow : System.Dynamic.DynamicObject, IBOSDynamicRow
    {
        public BOSDynamicRow(DataObject activeObject, string entityKey, BusinessInfo businessInfo)
        {
            this.ActiveObject = activeObject;
            this.EntityKey = entityKey;
            this.BusinessInfo = businessInfo;
            this.RowIndex = -1;
        }

        public BOSDynamicRow(DataObject activeObject, string entityKey, IDynamicFormModel model)
            : this(activeObject, entityKey, model, -1)
        {
        }

        public BOSDynamicRow(DataObject activeObject, string entityKey, IDynamicFormModel model, int rowIndex)
            : this(activeObject, entityKey, model == null ? null : model.BusinessInfo)
        {
            this.Model = model;
            this.RowIndex = rowIndex;
        }

        public DataObject ActiveObject { get; private set; }

        public string EntityKey { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public IDynamicFormModel Model { get; private set; }

        public int RowIndex { get; private set; }

        public IBOSDynamicTable ActiveTable
        {
            get { return new Table(this.BusinessInfo == null || this.EntityKey == null ? null : this.BusinessInfo.GetEntity(this.EntityKey)); }
        }

        public object GetFieldValue(string key)
        {
            object value;
            return this.TryGetMember(key, out value) ? value : null;
        }

        public bool TryGetMember(string name, out object value)
        {
            value = null;
            DataObject holder;
            DynamicProperty property = this.Find(name, out holder);
            if (property == null)
            {
                return false;
            }
            value = property.GetValue(holder);
            if (value is DataObject)
            {
                value = new BOSDynamicRow((DataObject)value, null, (BusinessInfo)null);
            }
            else if (value is LocaleValue || value is DBNull)
            {
                value = value is DBNull ? null : value.ToString();
            }
            return true;
        }

        public bool TrySetMember(string name, object value)
        {
            DataObject holder;
            DynamicProperty property = this.Find(name, out holder);
            if (property == null)
            {
                return false;
            }
            if (value is BOSDynamicRow)
            {
                value = ((BOSDynamicRow)value).ActiveObject;
            }
            Type type = property.PropertyType == null ? null : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (value is IConvertible && type != null && type != typeof(object) && !type.IsInstanceOfType(value) && typeof(IConvertible).IsAssignableFrom(type))
            {
                value = Convert.ChangeType(value, type);
            }
            property.SetValue(holder, value);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return this.TryGetMember(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            return this.TrySetMember(binder.Name, value);
        }

        // A field's property on the row or on the parent that holds it; else a property of the object itself.
        private DynamicProperty Find(string name, out DataObject holder)
        {
            holder = null;
            Field field = this.BusinessInfo == null ? null : this.BusinessInfo.GetField(name);
            if (field != null && field.DynamicProperty != null)
            {
                holder = this.ActiveObject;
                while (holder != null && !holder.DynamicObjectType.Properties.Contains(field.DynamicProperty.Name))
                {
                    holder = holder.Parent as DataObject;
                }
                if (holder != null)
                {
                    return field.DynamicProperty;
                }
            }
            holder = this.ActiveObject;
            return holder != null && holder.DynamicObjectType.Properties.ContainsKey(name) ? holder.DynamicObjectType.Properties[name] : null;
        }

        private class Table : IBOSDynamicTable
        {
            public Table(Entity entity)
            {
                this.Entity = entity;
            }

            public Entity Entity { get; private set; }
        }
    }
}
