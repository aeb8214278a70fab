// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BusinessInfo: the business part of a form's metadata, a container of its form, entities, fields and other elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public class BusinessInfo
    {
        // The data transfer type of the records of a form given by this business info, named from the form id
        // under the given namespaces.
        public DTOType BuildDTOTypeWithPrefix(string formId, string dtoNamespace, string serviceNamespace)
        {
            return new DTOType { Name = formId, Namespace = dtoNamespace, ServiceNamespace = serviceNamespace, DynamicObjectType = this.GetDynamicObjectType() };
        }

        private List<Element> _elements = new List<Element>();

        private bool _typesBuilt;

        // A sub-info's fields (".FA.FB"), which name its type's extension too, so the data-entity cache keeps apart objects of a form's other shapes.
        private string _subFields;

        public bool IsRuntime { get; set; }

        public string DTONS { get; set; }

        public string DTOServiceNS { get; set; }

        public List<Element> Elements
        {
            get { return this._elements; }
        }

        public List<Entity> Entrys
        {
            get { return this._elements.OfType<Entity>().ToList(); }
        }

        public List<Field> Fields
        {
            get { return this.GetFieldList(); }
        }

        private OrgField _mainOrgField;

        // The main organisation field: the one set (the metadata load picks the first org field marked main), else the first marked main or the form's use-org field.
        public OrgField MainOrgField
        {
            get
            {
                if (this._mainOrgField != null)
                {
                    return this._mainOrgField;
                }
                List<OrgField> orgs = this.GetFieldList().OfType<OrgField>().ToList();
                string useOrg = this.GetForm() == null ? null : this.GetForm().UseOrgFieldKey;
                return orgs.FirstOrDefault(f => f.IsMainOrg) ?? orgs.FirstOrDefault(f => string.Equals(f.Key, useOrg, StringComparison.OrdinalIgnoreCase));
            }
            set
            {
                this._mainOrgField = value;
            }
        }

        // The head entity's table with its columns.
        public Table RootTable
        {
            get
            {
                Entity head = this.GetEntity(0);
                return head == null ? null : new Table(head);
            }
        }

        public DynamicObjectType DynamicObjectType
        {
            get { return this.GetDynamicObjectType(); }
        }

        public void Add(Element element)
        {
            this._elements.Add(element);
            Entity entity = element as Entity;
            if (entity != null)
            {
                entity.Owner = this;
            }
            Field field = element as Field;
            if (field != null)
            {
                field.Owner = this;
            }
            if (field != null && field.Entity == null && !string.IsNullOrEmpty(field.EntityKey))
            {
                field.Entity = this.GetEntity(field.EntityKey);
            }
            if (field != null && field.Entity != null && !field.Entity.Fields.Contains(field))
            {
                field.Entity.Fields.Add(field);
            }
            this._typesBuilt = false;
        }

        public void Remove(Element element)
        {
            this._elements.Remove(element);
            Field field = element as Field;
            if (field != null && field.Entity != null)
            {
                field.Entity.Fields.Remove(field);
            }
            this._typesBuilt = false;
        }

        // Puts the link entities the form's link settings name among the elements, under the entries they belong to.
        public void BuilderLinkEntry()
        {
            Form form = this.GetForm();
            if (form == null || form.LinkSet == null)
            {
                return;
            }
            foreach (LinkEntity linkEntity in form.LinkSet.LinkEntitys.Where(l => !this._elements.Contains(l)))
            {
                if (linkEntity.ParentEntity == null && !string.IsNullOrEmpty(linkEntity.ParentEntityKey))
                {
                    linkEntity.ParentEntity = this.GetEntity(linkEntity.ParentEntityKey) as EntryEntity;
                }
                this.Add(linkEntity);
            }
        }

        public bool ContainsKey(string key)
        {
            return this.GetElement(key) != null;
        }

        public Form GetForm()
        {
            return this._elements.OfType<Form>().FirstOrDefault();
        }

        public Element GetElement(string key)
        {
            return this._elements.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public Field GetField(string key)
        {
            return this.GetElement(key) as Field;
        }

        public bool TryGetBOSFieldByKey(string key, out BOSField field)
        {
            Field found = this.GetField(key);
            field = found == null ? null : new BOSField(found);
            return field != null;
        }

        // A key may name the field itself or one of its properties ("FMaterialId.FNumber"): the real field is the first part's.
        public Field GetRealField(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            return this.GetField(key) ?? this.GetField(key.Split('.')[0]);
        }

        public Entity GetEntity(string key)
        {
            return this.GetElement(key) as Entity;
        }

        public Entity GetEntity(int index)
        {
            List<Entity> entrys = this.Entrys;
            return index >= 0 && index < entrys.Count ? entrys[index] : null;
        }

        public EntryEntity GetEntryEntity(string key)
        {
            return this.GetElement(key) as EntryEntity;
        }

        // The number of entities (the head included), the bound of GetEntity(index).
        public int GetEntryCount()
        {
            return this.Entrys.Count;
        }

        public List<Field> GetFieldList()
        {
            return this._elements.OfType<Field>().ToList();
        }

        public BillNoField GetBillNoField()
        {
            Form form = this.GetForm();
            if (form != null && !string.IsNullOrEmpty(form.NumberFieldKey))
            {
                BillNoField byKey = this.GetField(form.NumberFieldKey) as BillNoField;
                if (byKey != null)
                {
                    return byKey;
                }
            }
            return this.GetFieldList().OfType<BillNoField>().FirstOrDefault();
        }

        public BillStatusField GetBillStatusField()
        {
            Form form = this.GetForm();
            if (form != null && !string.IsNullOrEmpty(form.DocumentStatusFieldKey))
            {
                BillStatusField byKey = this.GetField(form.DocumentStatusFieldKey) as BillStatusField;
                if (byKey != null)
                {
                    return byKey;
                }
            }
            return this.GetFieldList().OfType<BillStatusField>().FirstOrDefault();
        }

        public BillTypeField GetBillTypeField()
        {
            return this.GetFieldList().OfType<BillTypeField>().FirstOrDefault();
        }

        public BillTypeField GetBillTypeField(Form billForm)
        {
            return this.GetBillTypeField();
        }

        // A copy holding only the given fields, with the entities they lie on (and those entities' parents).
        public BusinessInfo GetSubBusinessInfo(List<string> fieldKeys)
        {
            this.BindFields();
            BusinessInfo sub = new BusinessInfo();
            Form form = this.GetForm();
            if (form != null)
            {
                sub.Add(form);
            }
            List<Field> fields = fieldKeys.Select(k => this.GetRealField(k)).Where(f => f != null).Distinct().ToList();
            HashSet<Entity> entities = new HashSet<Entity>();
            Entity head = this.GetEntity(0);
            if (head != null)
            {
                entities.Add(head);
            }
            foreach (Field field in fields)
            {
                for (Entity e = field.Entity; e != null; e = e.ParentEntity ?? this.ParentOf(e))
                {
                    entities.Add(e);
                }
            }
            Dictionary<Entity, Entity> copies = new Dictionary<Entity, Entity>();
            foreach (Entity entity in this.Entrys.Where(entities.Contains))
            {
                Entity copy = entity.CloneShallow();
                copies[entity] = copy;
                sub.Add(copy);
            }
            foreach (Entity copy in copies.Values.Where(c => c.ParentEntity != null && copies.ContainsKey(c.ParentEntity)))
            {
                copy.ParentEntity = copies[copy.ParentEntity];
            }
            foreach (Field field in fields)
            {
                Field copy = (Field)field.Clone();
                copy.Entity = field.Entity == null ? null : copies[field.Entity];
                sub.Add(copy);
            }
            sub._subFields = string.Concat(fields.Select(f => "." + f.Key).OrderBy(k => k, StringComparer.Ordinal));
            return sub;
        }

        public BusinessInfo GetSubBusinessInfo(List<string> fieldKeys, string cacheKey)
        {
            return this.GetSubBusinessInfo(fieldKeys);
        }

        public object Clone()
        {
            return this.GetSubBusinessInfo(this.GetFieldList().Select(f => f.Key).ToList());
        }

        private Kingdee.BOS.Core.Metadata.QueryElement.QueryInfo _queryInfo;

        // The form's query, built once and kept until cleared.
        public Kingdee.BOS.Core.Metadata.QueryElement.QueryInfo GetQueryInfo()
        {
            return _queryInfo ?? (_queryInfo = new Kingdee.BOS.Core.Metadata.QueryElement.QueryInfo(this));
        }

        public void ClearQueryInfo()
        {
            _queryInfo = null;
        }

        public DynamicObjectType GetDynamicObjectType()
        {
            return this.GetDynamicObjectType(false);
        }

        // The data type of a bill: the head entity's type, with a collection property for each entry
        // (a sub-entry's collection lies on its parent entry's type) and a property for each field.
        public DynamicObjectType GetDynamicObjectType(bool rebuild)
        {
            this.BindFields();
            Entity head = this.GetEntity(0);
            if (head == null)
            {
                return null;
            }
            if (!this._typesBuilt || rebuild || !head.HasDynamicObjectType)
            {
                Form form = this.GetForm();
                Type headPkType = form == null || form.PkFieldType == EnumPkFieldType.Int64 ? typeof(long) : form.PkFieldType == EnumPkFieldType.Int32 ? typeof(int) : typeof(string);
                head.PkFieldType = headPkType;
                foreach (Entity entity in this.Entrys)
                {
                    entity.BuildDynamicObjectType(entity.PkFieldType);
                }
                foreach (Entity entity in this.Entrys.Where(e => !ReferenceEquals(e, head)))
                {
                    Entity parent = entity.ParentEntity ?? this.ParentOf(entity) ?? head;
                    entity.DynamicProperty = parent.DynamicObjectType.RegisterCollectionProperty(entity.EntryName, entity.DynamicObjectType);
                }
                // A base data's master id is a system property of its head, as Id is.
                if (form != null && !string.IsNullOrEmpty(form.MasterPKFieldName) && !head.DynamicObjectType.Properties.ContainsKey("msterID"))
                {
                    head.DynamicObjectType.RegisterSimpleProperty("msterID", headPkType, headPkType == typeof(string) ? (object)string.Empty : Convert.ChangeType(0, headPkType), false,
                        new Kingdee.BOS.Orm.DataEntity.SimplePropertyAttribute { Alias = form.MasterPKFieldName });
                }
                // A conversion's target (a form with link entities) carries, unstored, what the conversion hands on with each bill (attachments to copy).
                if (form != null && form.LinkSet.LinkEntitys.Count > 0 && !head.DynamicObjectType.Properties.ContainsKey(ConvertElement.ConvertTakeHelper.PropertyName))
                {
                    head.DynamicObjectType.RegisterSimpleProperty(ConvertElement.ConvertTakeHelper.PropertyName, typeof(ConvertElement.ConvertTakeDataInfo), null, false, new Kingdee.BOS.Orm.DataEntity.DbIgnoreAttribute());
                }
                // The form's id (and a sub-info's fields) names the type's extension, which the data-entity cache keys its region by.
                head.DynamicObjectType.ExtendName = form == null ? head.Key : form.Id + this._subFields;
                this._typesBuilt = true;
            }
            return head.DynamicObjectType;
        }

        // Ties each field added before its entity to the entity its EntityKey names.
        private void BindFields()
        {
            foreach (Field field in this.GetFieldList().Where(f => f.Entity == null && !string.IsNullOrEmpty(f.EntityKey)))
            {
                field.Entity = this.GetEntity(field.EntityKey);
                if (field.Entity != null && !field.Entity.Fields.Contains(field))
                {
                    field.Entity.Fields.Add(field);
                    this._typesBuilt = false;
                }
            }
        }

        private Entity ParentOf(Entity entity)
        {
            SubEntryEntity sub = entity as SubEntryEntity;
            if (sub != null && !string.IsNullOrEmpty(sub.ParentEntityKey))
            {
                return this.GetEntity(sub.ParentEntityKey);
            }
            return null;
        }

        public class Table
        {
            public Table(Entity entity)
            {
                this.Entity = entity;
                this.Fields = entity.Fields.Select(f => new Column(f)).ToList();
            }

            public Entity Entity { get; private set; }

            public string TableName
            {
                get { return this.Entity.TableName; }
            }

            public List<Column> Fields { get; private set; }
        }

        public class Column
        {
            public Column(Field field)
            {
                this.Field = field;
            }

            public Field Field { get; private set; }
        }
    }
}
