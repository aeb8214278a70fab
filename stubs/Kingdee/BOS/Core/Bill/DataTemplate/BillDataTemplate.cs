// Stand-in for the platform's Kingdee.BOS.Core.Bill.DataTemplate.BillDataTemplate: a user's bill entry template, a typed view of its data object.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.DataTemplate
{
    public class BillDataTemplate : DynamicObjectView
    {
        public BillDataTemplate(DynamicObject dataEntity)
            : base(dataEntity)
        {
        }

        public object Id
        {
            get { return this.Get("Id"); }
            set { this.Set("Id", value); }
        }

        public string FormId
        {
            get { return Convert.ToString(this.Get("FormId")); }
            set { this.Set("FormId", value); }
        }

        public bool IsDefault
        {
            get { object value = this.Get("IsDefault"); return value != null && Convert.ToBoolean(value); }
            set { this.Set("IsDefault", value); }
        }

        // The template's field values, as text.
        public string Parameters
        {
            get { return Convert.ToString(this.Get("Parameters")); }
            set { this.Set("Parameters", value); }
        }

        public LocaleValue Name
        {
            get { return this.Get("Name") as LocaleValue ?? new LocaleValue(Convert.ToString(this.Get("Name"))); }
            set { this.Set("Name", value); }
        }

        public static explicit operator BillDataTemplate(DynamicObject dataEntity)
        {
            return dataEntity == null ? null : new BillDataTemplate(dataEntity);
        }

        private object Get(string name)
        {
            return this.DataEntity.DynamicObjectType.Properties.ContainsKey(name) ? this.DataEntity[name] : null;
        }

        private void Set(string name, object value)
        {
            if (this.DataEntity.DynamicObjectType.Properties.ContainsKey(name))
            {
                this.DataEntity[name] = value;
            }
        }
    }
}
