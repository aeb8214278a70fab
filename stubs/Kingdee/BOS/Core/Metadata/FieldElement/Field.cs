// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.Field: a field of an entity, bound to a column and to a property of the entity's data type.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class Field : Element
    {
        private string _entityKey;

        private string _propertyName;

        private string _tableName;

        public Entity Entity { get; set; }

        public string EntityKey
        {
            get { return this.Entity == null ? this._entityKey : this.Entity.Key; }
            set { this._entityKey = value; }
        }

        public string FieldName { get; set; }

        // The name of the field's property on its entity's data type; the key by default.
        public string PropertyName
        {
            get { return string.IsNullOrEmpty(this._propertyName) ? this.Key : this._propertyName; }
            set { this._propertyName = value; }
        }

        // The table of the field's column: its own where it is given one (a multi-select field's link table), else its entity's.
        public string TableName
        {
            get { return string.IsNullOrEmpty(this._tableName) && this.Entity != null ? this.Entity.TableName : this._tableName; }
            set { this._tableName = value; }
        }

        // Only a table given to the field itself is stored with it.
        public bool ShouldSerializeTableName()
        {
            return !string.IsNullOrEmpty(this._tableName);
        }

        public int FieldType { get; set; }

        public string Suffix { get; set; }

        public DefaultValue DefValue { get; set; }

        public int Tabindex { get; set; }

        public int ListTabIndex { get; set; }

        public decimal MaxDataScope { get; set; }

        public decimal MinDataScope { get; set; }

        public string ControlFieldKey { get; set; }

        // The field this one depends on (a quantity's unit, an amount's currency, a property's base-data field).
        public Field ControlField
        {
            get { return this._controlField ?? (this.Owner == null || string.IsNullOrEmpty(this.ControlFieldKey) ? null : this.Owner.GetField(this.ControlFieldKey)); }
            set { this._controlField = value; }
        }

        public List<FormBusinessService> UpdateActions { get; set; } = new List<FormBusinessService>();

        internal BusinessInfo Owner { get; set; }

        private Field _controlField;

        public int MustInput { get; set; }

        // How the field's values are masked; null when they are not.
        public Kingdee.BOS.Core.Cvp.Mk.CvpMkSchemeMeta CvpMkScheme { get; set; }

        // The validation rules set on the field.
        public List<FormValidationElement.AbstractValidation> Validations { get; set; } = new List<FormValidationElement.AbstractValidation>();

        // The validators of the field's rules in use, with a required rule when the field must be input and has none.
        public List<Validation.AbstractValidator> GetValidators()
        {
            List<FormValidationElement.AbstractValidation> rules = new List<FormValidationElement.AbstractValidation>(this.Validations.FindAll(v => v.IsUsed));
            if (this.MustInput > 0 && !rules.Exists(v => v is FormValidationElement.RequiredValidation))
            {
                rules.Add(new FormValidationElement.RequiredValidation { FieldKey = this.Key, DisplayToFieldKey = this.Key });
            }
            List<Validation.AbstractValidator> validators = new List<Validation.AbstractValidator>();
            foreach (FormValidationElement.AbstractValidation rule in rules)
            {
                if (string.IsNullOrEmpty(rule.FieldKey))
                {
                    rule.FieldKey = this.Key;
                }
                Validation.AbstractValidator validator = rule.CreateValidator();
                if (string.IsNullOrEmpty(validator.EntityKey) && this.Entity != null)
                {
                    validator.EntityKey = this.Entity.Key;
                }
                validators.Add(validator);
            }
            return validators;
        }

        public int DatabaseType { get; set; }

        public string ConditionType { get; set; }

        public string DefaultCondition { get; set; }

        public int FireUpdateEvent { get; set; }

        public string CvpMkTypeId { get; set; }

        public bool EnableSha { get; set; }

        public string CvpProviderId { get; set; }

        public int FieldEncryptionType { get; set; }

        public bool FieldEncrty { get; set; }

        public string SecretKey { get; set; }

        public DynamicProperty ShaDynamicProperty { get; set; }

        public List<Field> ChildrenFields { get; set; } = new List<Field>();

        // The field's function switches, one bit each: 1 import, 2 export template, 4 conversion; all are on unless a metadata turns one off.
        public int FunctionControl { get; set; } = -1;

        private DynamicProperty _dynamicProperty;

        // The field's property on its entity's data type; the business info holding the field builds it when first asked.
        public DynamicProperty DynamicProperty
        {
            get
            {
                if (this._dynamicProperty == null && this.Owner != null && this.Entity != null && !this.Entity.HasDynamicObjectType)
                {
                    this.Owner.GetDynamicObjectType();
                }
                return this._dynamicProperty;
            }
            set { this._dynamicProperty = value; }
        }

        public int GetFieldEncryptionType()
        {
            return this.FieldEncryptionType;
        }

        // A field with a masking type is masked wherever it shows.
        public bool IsNeedMk(Cvp.Mk.CvpMkShowType showType)
        {
            return !string.IsNullOrEmpty(this.CvpMkTypeId);
        }

        public bool GetFieldEncrty()
        {
            return this.FieldEncrty;
        }

        // The column definition of the field in a table the code creates: its column name and a column type for its value.
        public string ToDbStatement()
        {
            Type type = Nullable.GetUnderlyingType(this.ValueType) ?? this.ValueType;
            string dbType = type == typeof(decimal) ? "DECIMAL(23,10)"
                : type == typeof(int) ? "INT"
                : type == typeof(long) ? "BIGINT"
                : type == typeof(DateTime) ? "DATETIME"
                : type == typeof(bool) ? "CHAR(1)"
                : "NVARCHAR(255)";
            return string.Format("{0} {1}", this.FieldName, dbType);
        }

        public bool IsMustInput()
        {
            return this.MustInput == 1;
        }

        public bool IsImportFieldControl()
        {
            return (this.FunctionControl & 1) != 0;
        }

        public bool IsExportFieldTemplateControl()
        {
            return (this.FunctionControl & 2) != 0;
        }

        public bool IsConvertToteControl()
        {
            return (this.FunctionControl & 4) != 0;
        }

        public virtual string GetMaxDataScope()
        {
            return this.MaxDataScope.ToString();
        }

        public virtual string GetMinDataScope()
        {
            return this.MinDataScope.ToString();
        }

        public object Clone()
        {
            Field copy = (Field)this.MemberwiseClone();
            copy.Entity = null;
            copy.DynamicProperty = null;
            copy.Owner = null;
            return copy;
        }

        public object GetFieldValue(DynamicObject dataEntity)
        {
            return this.DynamicProperty == null || dataEntity == null ? null : this.DynamicProperty.GetValue(dataEntity);
        }

        // The CLR type of the field's value.
        internal virtual Type ValueType
        {
            get { return typeof(string); }
        }

        // An unset text is empty, as its column's default (NOT NULL DEFAULT '') and the code's cleared texts have it.
        internal virtual void RegisterDynamicProperty(DynamicObjectType entityType)
        {
            this.DynamicProperty = entityType.RegisterSimpleProperty(this.PropertyName, this.ValueType, this.ValueType == typeof(string) ? string.Empty : null, false, new SimplePropertyAttribute { Alias = this.FieldName });
        }
    }
}
