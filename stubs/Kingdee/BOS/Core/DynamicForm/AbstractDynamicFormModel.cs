// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.AbstractDynamicFormModel: the data model of a form: one bill, its entry rows, and field values read and set by key and row.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public abstract class AbstractDynamicFormModel : IDynamicFormModel, IDynamicFormModelService, IDisposable
    {
        private readonly Dictionary<string, int> _currentRows = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        private IResourceServiceProvider _provider;

        private int _initiLevel;

        // The bills created while initialising, which get their default values when it ends.
        private readonly List<DynamicObject> _initiDataObjects = new List<DynamicObject>();

        public Context Context { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public BusinessInfo BillBusinessInfo
        {
            get { return this.BusinessInfo; }
        }

        public BillOpenParameter OpenParameter { get; set; }

        public DynamicObject DataObject { get; set; }

        public void SetContext(Context context, BusinessInfo businessInfo, IResourceServiceProvider provider)
        {
            this.Context = context;
            this.BusinessInfo = businessInfo;
            this._provider = provider;
        }

        public T GetService<T>()
        {
            return this._provider == null ? default(T) : (T)this._provider.GetService(typeof(T));
        }

        public void BeginIniti()
        {
            this._initiLevel++;
        }

        // Closing the outermost initialisation fills the head fields still empty with their default values, on each bill it made.
        public void EndIniti()
        {
            if (this._initiLevel > 0)
            {
                this._initiLevel--;
            }
            if (this._initiLevel == 0 && this.DataObject != null)
            {
                DynamicObject current = this.DataObject;
                foreach (DynamicObject dataObject in this._initiDataObjects.Where(o => o != current))
                {
                    this.DataObject = dataObject;
                    this.FillDefaultValues();
                }
                this._initiDataObjects.Clear();
                this.DataObject = current;
                this.FillDefaultValues();
            }
        }

        public void CreateNewData()
        {
            this.CreateNewData(null);
        }

        public void CreateNewData(DynamicObject dataObject)
        {
            this.DataObject = dataObject ?? new DynamicObject(this.BusinessInfo.GetDynamicObjectType());
            this._currentRows.Clear();
            if (this._initiLevel == 0)
            {
                this.FillDefaultValues();
            }
            else
            {
                this._initiDataObjects.Add(this.DataObject);
            }
        }

        public object GetValue(string key)
        {
            return this.GetValue(key, this.GetCurrentRow(key));
        }

        public object GetValue(string key, int row)
        {
            return this.GetValue(this.GetFieldOrThrow(key), row);
        }

        public object GetValue(Field field)
        {
            return this.GetValue(field, this.GetCurrentRow(field.Key));
        }

        public void SetValue(string key, object value)
        {
            this.SetValue(key, value, this.GetCurrentRow(key));
        }

        public void SetValue(string key, object value, int row)
        {
            Field field = this.GetFieldOrThrow(key);
            this.SetValue(field, this.GetEntityDataObject(field.Entity, row), value);
        }

        public void SetValue(Field field, DynamicObject entityDataObject, object value)
        {
            if (entityDataObject == null)
            {
                throw new ArgumentOutOfRangeException("entityDataObject", "No row of " + field.EntityKey + " to set " + field.Key + " on.");
            }
            entityDataObject[this.GetPropertyName(field)] = value;
        }

        public DynamicObjectCollection GetEntityDataObject(Entity entity)
        {
            if (this.DataObject == null || entity.ParentEntity == null && !(entity is EntryEntity) && !(entity is SubHeadEntity))
            {
                return null;
            }
            DynamicObject parent = entity is SubEntryEntity
                ? this.GetEntityDataObject(entity.ParentEntity, this.GetEntryCurrentRowIndex(entity.ParentEntity.Key))
                : this.DataObject;
            if (parent == null)
            {
                return null;
            }
            return parent[entity.DynamicProperty != null ? entity.DynamicProperty.Name : entity.EntryName] as DynamicObjectCollection;
        }

        public DynamicObjectCollection GetEntityDataObject(string entityKey)
        {
            return this.GetEntityDataObject(this.BusinessInfo.GetEntity(entityKey));
        }

        // The head itself for the head entity; otherwise the row at that index, or null past the last row.
        public DynamicObject GetEntityDataObject(Entity entity, int row)
        {
            DynamicObjectCollection rows = this.GetEntityDataObject(entity);
            if (rows == null)
            {
                return entity is EntryEntity || entity is SubHeadEntity ? null : this.DataObject;
            }
            if (entity is SubHeadEntity)
            {
                row = 0;
            }
            return row >= 0 && row < rows.Count ? rows[row] : null;
        }

        public int GetRowIndex(Entity entity, DynamicObject row)
        {
            DynamicObjectCollection rows = this.GetEntityDataObject(entity);
            return rows == null ? -1 : rows.IndexOf(row);
        }

        public int GetEntryRowCount(string entityKey)
        {
            DynamicObjectCollection rows = this.GetEntityDataObject(entityKey);
            return rows == null ? 0 : rows.Count;
        }

        public int GetEntryCurrentRowIndex(string entityKey)
        {
            int row;
            return this._currentRows.TryGetValue(entityKey, out row) ? row : 0;
        }

        public void SetEntryCurrentRowIndex(string entityKey, int row)
        {
            this._currentRows[entityKey] = row;
        }

        // The new row becomes the entity's current row.
        public void CreateNewEntryRow(Entity entity, int row = -1)
        {
            DynamicObjectCollection rows = this.GetEntityDataObject(entity);
            DynamicObject newRow = new DynamicObject(rows.DynamicCollectionItemPropertyType);
            if (row < 0 || row > rows.Count)
            {
                rows.Add(newRow);
            }
            else
            {
                rows.Insert(row, newRow);
            }
            this.SetEntryCurrentRowIndex(entity.Key, rows.IndexOf(newRow));
        }

        public void BatchCreateNewEntryRow(string entityKey, int count)
        {
            Entity entity = this.BusinessInfo.GetEntity(entityKey);
            for (int i = 0; i < count; i++)
            {
                this.CreateNewEntryRow(entity, -1);
            }
        }

        public void DeleteEntryRow(string entityKey, int row)
        {
            DynamicObjectCollection rows = this.GetEntityDataObject(entityKey);
            if (rows != null && row >= 0 && row < rows.Count)
            {
                rows.RemoveAt(row);
            }
        }

        public void ClearNoDataRow()
        {
            this.ForceClearNoDataRow();
        }

        // Removes the entry rows whose every field is still empty.
        public void ForceClearNoDataRow()
        {
            foreach (Entity entity in this.BusinessInfo.Entrys.Where(e => e is EntryEntity))
            {
                DynamicObjectCollection rows = this.GetEntityDataObject(entity);
                if (rows == null)
                {
                    continue;
                }
                List<Field> fields = this.BusinessInfo.GetFieldList().Where(f => f.Entity == entity).ToList();
                foreach (DynamicObject row in rows.ToList())
                {
                    if (fields.All(f => IsEmpty(this.ReadProperty(row, f))))
                    {
                        rows.Remove(row);
                    }
                }
            }
        }

        public virtual Field GetFlexFieldByKey(string key)
        {
            return null;
        }

        public virtual DynamicObject LoadFieldDataWithCoreFilter(BaseDataField field, object pkValue, DynamicObject activeRow)
        {
            throw new NotSupportedException("stand-in: AbstractDynamicFormModel.LoadFieldDataWithCoreFilter");
        }

        public virtual DynamicObject LoadReferenceData(DynamicObjectType dt, object pkValue)
        {
            throw new NotSupportedException("stand-in: AbstractDynamicFormModel.LoadReferenceData");
        }

        public virtual DynamicObject[] LoadReferenceDataBatch(DynamicObjectType dt, object[] pkValues)
        {
            throw new NotSupportedException("stand-in: AbstractDynamicFormModel.LoadReferenceDataBatch");
        }

        public virtual DynamicObject[] LoadReferenceDataBatch(DynamicObjectType dt, QueryBuilderParemeter queryParemeter)
        {
            throw new NotSupportedException("stand-in: AbstractDynamicFormModel.LoadReferenceDataBatch");
        }

        public virtual DynamicObject[] LoadFileInfos(string[] fileIds)
        {
            throw new NotSupportedException("stand-in: AbstractDynamicFormModel.LoadFileInfos");
        }

        public virtual void SetCombinedValue(string combinedKey, string valueKey, object value, int row)
        {
            this.SetValue(combinedKey, valueKey, row);
            this.SetValue(valueKey, value, row);
        }

        public virtual void SetItemValueByIDFromClient(string key, object id, int row)
        {
            this.SetValue(key, id, row);
        }

        public virtual void SetItemValueByField(string key, string fieldKey, string fieldValue, int row)
        {
            throw new NotSupportedException("stand-in: AbstractDynamicFormModel.SetItemValueByField");
        }

        public virtual void SetItemValueByNumber(string key, string number, int row)
        {
            throw new NotSupportedException("stand-in: AbstractDynamicFormModel.SetItemValueByNumber");
        }

        public virtual void SetItemValueByNumbers(string key, string[] numbers, int startRow)
        {
            throw new NotSupportedException("stand-in: AbstractDynamicFormModel.SetItemValueByNumbers");
        }

        public virtual void Dispose()
        {
            this.DataObject = null;
            this._currentRows.Clear();
        }

        private object GetValue(Field field, int row)
        {
            DynamicObject entityDataObject = this.GetEntityDataObject(field.Entity, row);
            return entityDataObject == null ? null : this.ReadProperty(entityDataObject, field);
        }

        private object ReadProperty(DynamicObject entityDataObject, Field field)
        {
            string name = this.GetPropertyName(field);
            return entityDataObject.DynamicObjectType.Properties.ContainsKey(name) ? entityDataObject[name] : null;
        }

        private string GetPropertyName(Field field)
        {
            return field.DynamicProperty != null ? field.DynamicProperty.Name : (field.PropertyName ?? field.Key);
        }

        private Field GetFieldOrThrow(string key)
        {
            Field field = this.BusinessInfo.GetField(key) ?? this.GetFlexFieldByKey(key);
            if (field == null)
            {
                throw new ArgumentException("Form " + this.BusinessInfo.GetForm().Id + " has no field " + key + ".", "key");
            }
            return field;
        }

        private int GetCurrentRow(string key)
        {
            Field field = this.BusinessInfo.GetField(key);
            return field == null || field.Entity == null ? 0 : this.GetEntryCurrentRowIndex(field.EntityKey);
        }

        private void FillDefaultValues()
        {
            IDefaultValueCalculator calculator = this.GetService<IDefaultValueCalculator>();
            if (calculator == null)
            {
                return;
            }
            calculator.Initialize(this);
            foreach (Field field in this.BusinessInfo.GetFieldList().Where(f => f.Entity != null && !(f.Entity is EntryEntity) && !(f.Entity is SubHeadEntity)))
            {
                if (!IsEmpty(this.ReadProperty(this.DataObject, field)))
                {
                    continue;
                }
                DefaultValue defaultValue = calculator.GetDefaltValue(field);
                if (defaultValue != null && defaultValue.Value != null && this.DataObject.DynamicObjectType.Properties.ContainsKey(this.GetPropertyName(field)))
                {
                    this.DataObject[this.GetPropertyName(field)] = defaultValue.Value;
                }
            }
        }

        // Null, blank text, an empty collection or a value type's default (0, false ...) count as empty.
        private static bool IsEmpty(object value)
        {
            if (value == null || value is string && string.IsNullOrWhiteSpace((string)value) || value is DynamicObjectCollection && ((DynamicObjectCollection)value).Count == 0)
            {
                return true;
            }
            Type type = value.GetType();
            return type.IsValueType && value.Equals(Activator.CreateInstance(type));
        }
    }
}
