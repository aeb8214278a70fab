// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.Entity: a table of a form (head, entry or sub-entry) holding its fields and its data type.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class Entity : Element
    {
        private string _entryName;

        private string _tableName;

        // A new table after the types were built (data migration's D_ copies) drops them, so that the business info builds them again on it.
        public string TableName
        {
            get { return this._tableName; }
            set
            {
                if (this._dynamicObjectType != null && this.Owner != null && this._tableName != value && this.Owner.GetEntity(0) != null)
                {
                    this.Owner.GetEntity(0)._dynamicObjectType = null;
                    this._dynamicObjectType = null;
                }
                this._tableName = value;
            }
        }

        public List<Field> Fields { get; private set; } = new List<Field>();

        public Entity ParentEntity { get; set; }

        public string EntryPkFieldName { get; set; }

        // The name of the entity's collection property on its parent's data type; the key by default.
        public string EntryName
        {
            get { return string.IsNullOrEmpty(this._entryName) ? this.Key : this._entryName; }
            set { this._entryName = value; }
        }

        public int EntityType { get; set; }

        // The platform's class of the entity's data objects where it has one (a sub-system reads as a SubSystem); else plain data objects.
        public string DataEntityClass { get; set; }

        public int Seq { get; set; }

        public int MustInput { get; set; }

        // The table's columns as the database has them, once read.
        public EntityTableSchema EntityTableSchema { get; set; }

        // How the entry's rows are grouped and summed; null when they are not.
        public GroupElement.GroupColumnInfo GroupColumnInfo { get; set; }

        // The rules of the entity that run business services.
        public List<EntityServiceRule> EntityServiceRules { get; set; } = new List<EntityServiceRule>();

        // The validation rules set on the entity.
        public List<FormValidationElement.AbstractValidation> Validations { get; set; } = new List<FormValidationElement.AbstractValidation>();

        // The validators of the entity's rules in use, with a must-input rule for an entry that must have rows and has none.
        public List<Validation.AbstractValidator> GetValidators()
        {
            List<FormValidationElement.AbstractValidation> rules = new List<FormValidationElement.AbstractValidation>(this.Validations.FindAll(v => v.IsUsed));
            if (this.MustInput == 1 && this is EntryEntity && !rules.Exists(v => v is FormValidationElement.EntryEntity.MustInputValidation))
            {
                rules.Add(new FormValidationElement.EntryEntity.MustInputValidation { DisplayToFieldKey = this.Key });
            }
            List<Validation.AbstractValidator> validators = new List<Validation.AbstractValidator>();
            foreach (FormValidationElement.AbstractValidation rule in rules)
            {
                Validation.AbstractValidator validator = rule.CreateValidator();
                if (string.IsNullOrEmpty(validator.EntityKey))
                {
                    validator.EntityKey = this.Key;
                }
                validators.Add(validator);
            }
            return validators;
        }

        public int SchemaType { get; set; }

        public string CvpRelationTable { get; set; }

        public string CvpRelationTableL { get; set; }

        public string TableAlias { get; set; }

        public Type PkFieldType { get; set; } = typeof(long);

        public List<Entity> ChildEntitys { get; set; } = new List<Entity>();

        public List<SplitTable> SplitTables { get; set; } = new List<SplitTable>();

        public string SrcEntityDisaFieldKey { get; set; }

        public DynamicProperty SrcDisaEntityDynamicProperty { get; set; }

        public string SeqFieldKey { get; set; }

        public DynamicProperty SeqDynamicProperty { get; set; }

        private DynamicObjectType _dynamicObjectType;

        private DynamicProperty _dynamicProperty;

        internal BusinessInfo Owner { get; set; }

        internal bool HasDynamicObjectType
        {
            get { return this._dynamicObjectType != null; }
        }

        // The entity's data type; the business info holding the entity builds it when first asked.
        public DynamicObjectType DynamicObjectType
        {
            get
            {
                if (this._dynamicObjectType == null && this.Owner != null)
                {
                    this.Owner.GetDynamicObjectType();
                }
                return this._dynamicObjectType;
            }
            set { this._dynamicObjectType = value; }
        }

        // The collection property holding the entity's rows on its parent's type (none for the head).
        public DynamicProperty DynamicProperty
        {
            get
            {
                if (this._dynamicProperty == null && this._dynamicObjectType == null && this.Owner != null)
                {
                    this.Owner.GetDynamicObjectType();
                }
                return this._dynamicProperty;
            }
            set { this._dynamicProperty = value; }
        }

        // The column type of the disassembly source key: it holds the source rows' keys as text.
        public string GetSrcDisaEntityFieldDBType()
        {
            return "VARCHAR(255)";
        }

        // A copy of the entity (its lists shared).
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        internal Entity CloneShallow()
        {
            Entity copy = (Entity)this.MemberwiseClone();
            copy.Fields = new List<Field>();
            copy.Owner = null;
            copy.DynamicObjectType = null;
            copy.DynamicProperty = null;
            copy.SeqDynamicProperty = null;
            copy.SrcDisaEntityDynamicProperty = null;
            return copy;
        }

        // Builds the entity's own type: its primary key "Id", the sequence "Seq" and the split source "SrcEntityDisa" when the entity has them, and a property for each field.
        internal void BuildDynamicObjectType(Type pkType)
        {
            DynamicObjectType type = new DynamicObjectType(this.Key, null, TypesContainer.GetOrRegister(this.DataEntityClass), DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = this.TableName });
            type.RegisterSimpleProperty("Id", pkType, null, false, new SimplePropertyAttribute(true) { Alias = this.EntryPkFieldName });
            this.SeqDynamicProperty = string.IsNullOrEmpty(this.SeqFieldKey) ? null : type.RegisterSimpleProperty("Seq", typeof(int), 0, false, new SimplePropertyAttribute { Alias = this.SeqFieldKey });
            this.SrcDisaEntityDynamicProperty = string.IsNullOrEmpty(this.SrcEntityDisaFieldKey) ? null
                : type.RegisterSimpleProperty("SrcEntityDisa", typeof(string), null, false, new SimplePropertyAttribute { Alias = this.SrcEntityDisaFieldKey });
            foreach (Field field in this.Fields)
            {
                field.RegisterDynamicProperty(type);
            }
            // The texts of the multi-language fields, one row a locale of the entity's <table>_L (read and written with the texts by the ORM).
            List<Field> texts = this.Fields.FindAll(f => f is MultiLangTextField);
            if (texts.Count > 0)
            {
                DynamicObjectType textType = new DynamicObjectType(this.Key + "_L");
                textType.RegisterSimpleProperty("PkId", typeof(object), null, false, new SimplePropertyAttribute { Alias = "FPKID" });
                textType.RegisterSimpleProperty("LocaleId", typeof(int), null, false, new SimplePropertyAttribute { Alias = "FLOCALEID" });
                texts.ForEach(f => textType.RegisterSimpleProperty(f.PropertyName, typeof(string), null, false, new SimplePropertyAttribute { Alias = f.FieldName }));
                type.RegisterCollectionProperty("MultiLanguageText", textType, new DbIgnoreAttribute());
            }
            this.DynamicObjectType = type;
        }
    }
}
