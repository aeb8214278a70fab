// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField: a field referencing a base-data object; its data is the object's id ("<property>_Id") and the object itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BaseDataField : Field, ILookUpField
    {
        public DTOType RefDTOType { get; set; }

        public BaseDataField()
        {
        }

        public BaseDataField(string key)
        {
            this.Key = key;
        }

        public LookUpObject LookUpObject { get; set; }

        public string LookUpObjectID { get; set; }

        private Kingdee.BOS.Core.Base.BasedataController.BaseDataController _controller;

        // The controller named by the lookup object, else the plain one.
        public Kingdee.BOS.Core.Base.BasedataController.BaseDataController Controller
        {
            get
            {
                if (this._controller == null)
                {
                    string className = this.LookUpObject == null ? null : this.LookUpObject.ControllerClass;
                    System.Type type = TypesContainer.GetOrRegister(className);
                    this._controller = type == null ? new Kingdee.BOS.Core.Base.BasedataController.BaseDataController() : (Kingdee.BOS.Core.Base.BasedataController.BaseDataController)System.Activator.CreateInstance(type);
                }
                return this._controller;
            }
            set
            {
                this._controller = value;
            }
        }

        // The query of the referred form, for the row being edited.
        public Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter BuildQueryParemeter(Kingdee.BOS.Core.DynamicForm.IDynamicFormModel model, DynamicObject activeRow)
        {
            return new Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter { FormId = this.LookUpObject != null && !string.IsNullOrEmpty(this.LookUpObject.FormId) ? this.LookUpObject.FormId : this.LookUpObjectID };
        }

        public int LookUpType { get; set; }

        public BaseDataFieldRefProperty NumberProperty { get; set; }

        public BaseDataFieldRefProperty NameProperty { get; set; }

        public BaseDataFieldRefPropertyCollection RefProperties { get; set; } = new BaseDataFieldRefPropertyCollection();

        public DynamicProperty RefIDDynamicProperty { get; set; }

        public DynamicObjectType RefFormDynamicObjectType { get; set; }

        // The id property refers to the object property; when the referenced type (built by the metadata load from the referenced
        // form) names its table, the reference loader reads the object from there. Without one, the object's key takes the look-up
        // object's key type (a bigint where none is named), as a form's does: the save's key setter walks referenced objects too.
        internal override void RegisterDynamicProperty(DynamicObjectType entityType)
        {
            this.RefIDDynamicProperty = entityType.RegisterSimpleProperty(this.PropertyName + "_Id", typeof(object), null, false, new SimplePropertyAttribute { Alias = this.FieldName },
                this.RefFormDynamicObjectType != null && this.RefFormDynamicObjectType.IsDefined(typeof(DataEntityTypeAttribute), true) ? new ReferenceAttribute(this.PropertyName) : null);
            DynamicObjectType refType = this.RefFormDynamicObjectType;
            if (refType == null)
            {
                refType = new DynamicObjectType(this.LookUpObject == null || string.IsNullOrEmpty(this.LookUpObject.FormId) ? this.Key : this.LookUpObject.FormId);
                EnumPkFieldType pkType = this.LookUpObject == null ? EnumPkFieldType.Int64 : this.LookUpObject.PkFieldType;
                refType.RegisterSimpleProperty("Id", pkType == EnumPkFieldType.Int64 ? typeof(long) : pkType == EnumPkFieldType.Int32 ? typeof(int) : typeof(string), null, false, new SimplePropertyAttribute(true));
                refType.RegisterSimpleProperty(this.NumberProperty == null ? "Number" : this.NumberProperty.PropertyName, typeof(string));
                refType.RegisterSimpleProperty(this.NameProperty == null ? "Name" : this.NameProperty.PropertyName, typeof(LocaleValue));
                this.RefFormDynamicObjectType = refType;
            }
            this.DynamicProperty = entityType.RegisterComplexProperty(this.PropertyName, refType);
        }

        public string OrgFieldKey { get; set; }

        public string SrcDisplayFieldName { get; set; }

        public string SrcFormDisplayFieldKey { get; set; }

        // Whether objects of the strategy are kept apart by organisation, so that a reference across organisations must be checked.
        public static bool CheckOrgSeprStrategyType(Enu_BaseDataStrategyType strategyType)
        {
            return strategyType == Enu_BaseDataStrategyType.CreateOrg || strategyType == Enu_BaseDataStrategyType.Allocate;
        }

        public static bool CheckOrgSeprStrategyType(string strategyType)
        {
            int value;
            return int.TryParse(strategyType, out value) && CheckOrgSeprStrategyType((Enu_BaseDataStrategyType)value);
        }

        public List<RefPropertyElement> RefPropertyKeys { get; set; } = new List<RefPropertyElement>();

        // The keys of the referenced form's fields the object is loaded with.
        // A plain base-data field keeps the filters as they are.
        public virtual void BeforeGetLookUpData(Base.BasedataController.Args.BeforeGetLookUpDataArgs e)
        {
        }

        public virtual void BeforeSetItemValueByNumber(Base.BasedataController.Args.BeforeCtrlSetItemValueByNumberArgs e)
        {
        }

        // The number, the name and the other referenced properties the object is loaded with.
        public List<string> GetRefPropertyKeys()
        {
            return new[] { this.NumberProperty, this.NameProperty }.Concat(this.RefProperties).Where(p => p != null).Select(p => p.Key)
                .Concat(this.RefPropertyKeys.Select(r => r.Key)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        // The property name, on the referenced object, of the referenced form's field with the given key.
        public string GetRefPropertyNameByKey(string key)
        {
            if (this.NumberProperty != null && string.Equals(this.NumberProperty.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                return this.NumberProperty.PropertyName;
            }
            if (this.NameProperty != null && string.Equals(this.NameProperty.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                return this.NameProperty.PropertyName;
            }
            string name = this.RefProperties.GetPropertyName(key);
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }
            RefPropertyElement refProperty = this.RefPropertyKeys.FirstOrDefault(r => string.Equals(r.Key, key, StringComparison.OrdinalIgnoreCase));
            return refProperty == null || string.IsNullOrEmpty(refProperty.PropertyName) ? key : refProperty.PropertyName;
        }

        public object GetRefPropertyValue(DynamicObject refObject, string key)
        {
            if (refObject == null)
            {
                return null;
            }
            string name = this.GetRefPropertyNameByKey(key);
            return refObject.DynamicObjectType.Properties.Contains(name) ? refObject[name] : null;
        }

        public string SrcFindFieldName { get; set; }

        public int DefaultGroupCatalog { get; set; }

        public bool FilterByOrg { get; set; }

        public int GroupSortType { get; set; }

        public int GroupDisplayType { get; set; }

        public int SupportGroup { get; set; }

        // The grouping of the form by this field, over the table of the group objects it looks up.
        public FormGroup GetFormGroup()
        {
            return new FormGroup
            {
                Id = this.Key,
                Key = this.Key,
                GroupField = this,
                GroupTableName = this.LookUpObject == null ? null : this.LookUpObject.TableName
            };
        }

        public object GetRefPropertyValue(object refObject, string key)
        {
            return this.GetRefPropertyValue(refObject as DynamicObject, key);
        }

        public object GetRefPropertyValue2(object refObject, string key)
        {
            return this.GetRefPropertyValue(refObject as DynamicObject, key);
        }
    }
}
