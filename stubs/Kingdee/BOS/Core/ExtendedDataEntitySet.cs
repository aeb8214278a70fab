// Stand-in for the platform's Kingdee.BOS.Core.ExtendedDataEntitySet: the rows of bills grouped by entity key, each with its bill and row index.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core
{
    public class ExtendedDataEntitySet
    {
        private Dictionary<string, ForWriteList<ExtendedDataEntity>> _rows = new Dictionary<string, ForWriteList<ExtendedDataEntity>>(StringComparer.OrdinalIgnoreCase);

        private BusinessInfo _info;

        public int StartIndex { get; set; }

        public void Parse(IEnumerable<DynamicObject> dataEntities, BusinessInfo info)
        {
            this._info = info;
            Dictionary<string, ForWriteList<ExtendedDataEntity>> dict = new Dictionary<string, ForWriteList<ExtendedDataEntity>>(StringComparer.OrdinalIgnoreCase);
            foreach (Entity entity in info.Entrys)
            {
                dict[entity.Key] = new ForWriteList<ExtendedDataEntity>();
            }
            int dataEntityIndex = this.StartIndex;
            foreach (DynamicObject dataEntity in dataEntities)
            {
                string billNo = this.GetBillNo(info, dataEntity);
                foreach (Entity entity in info.Entrys)
                {
                    if (entity is SubEntryEntity)
                    {
                        continue;
                    }
                    if (entity is EntryEntity)
                    {
                        this.AddEntryRows(info, dataEntityIndex, dict, dataEntity, (EntryEntity)entity);
                    }
                    else if (entity is SubHeadEntity)
                    {
                        DynamicObject subHead = this.GetRows(entity, dataEntity).FirstOrDefault();
                        if (subHead != null)
                        {
                            dict[entity.Key].Add(new ExtendedDataEntity(subHead, dataEntityIndex, 0, billNo));
                        }
                    }
                    else
                    {
                        dict[entity.Key].Add(new ExtendedDataEntity(dataEntity, dataEntityIndex, 0, billNo));
                    }
                }
                dataEntityIndex++;
            }
            foreach (KeyValuePair<string, ForWriteList<ExtendedDataEntity>> pair in dict)
            {
                this.AddExtendedDataEntities(pair.Key, pair.Value.ToArray());
            }
        }

        protected virtual void AddEntryRows(BusinessInfo info, int dataEntityIndex, Dictionary<string, ForWriteList<ExtendedDataEntity>> dict, DynamicObject dataEntity, EntryEntity entryEntity)
        {
            string billNo = this.GetBillNo(info, dataEntity);
            ForWriteList<ExtendedDataEntity> list = dict[entryEntity.Key];
            int rowIndex = 0;
            foreach (DynamicObject row in this.GetRows(entryEntity, dataEntity))
            {
                list.Add(new ExtendedDataEntity(row, dataEntityIndex, rowIndex, billNo));
                this.ParseChildEntitys(dataEntityIndex, rowIndex, dict, entryEntity, row, billNo);
                rowIndex++;
            }
        }

        protected void ParseChildEntitys(int dataEntityIndex, int rowIndex, Dictionary<string, ForWriteList<ExtendedDataEntity>> dict, EntryEntity entryEntity, DynamicObject row, string billNo)
        {
            if (this._info == null)
            {
                return;
            }
            foreach (Entity child in this._info.Entrys.Where(e => e is SubEntryEntity && e.ParentEntity == entryEntity))
            {
                int subRowIndex = 0;
                foreach (DynamicObject subRow in this.GetRows(child, row))
                {
                    dict[child.Key].Add(new ExtendedDataEntity(subRow, dataEntityIndex, rowIndex, subRowIndex, billNo));
                    subRowIndex++;
                }
            }
        }

        protected string GetBillNo(BusinessInfo info, DynamicObject dataEntity)
        {
            Field billNoField = info.GetFieldList().OfType<BillNoField>().FirstOrDefault();
            if (billNoField == null || dataEntity == null)
            {
                return string.Empty;
            }
            string name = billNoField.PropertyName ?? billNoField.Key;
            if (!dataEntity.DynamicObjectType.Properties.ContainsKey(name))
            {
                return string.Empty;
            }
            return Convert.ToString(dataEntity[name]);
        }

        private IEnumerable<DynamicObject> GetRows(Entity entity, DynamicObject parent)
        {
            object value = null;
            if (entity.DynamicProperty != null && parent.DynamicObjectType.Properties.ContainsKey(entity.DynamicProperty.Name))
            {
                value = entity.DynamicProperty.GetValue(parent);
            }
            if (value is DynamicObject)
            {
                return new DynamicObject[] { (DynamicObject)value };
            }
            IEnumerable<DynamicObject> rows = value as IEnumerable<DynamicObject>;
            return rows ?? Enumerable.Empty<DynamicObject>();
        }

        public void AddExtendedDataEntities(string entityKey, params ExtendedDataEntity[] dataEntities)
        {
            ForWriteList<ExtendedDataEntity> list;
            if (!this._rows.TryGetValue(entityKey, out list))
            {
                list = new ForWriteList<ExtendedDataEntity>();
                this._rows[entityKey] = list;
            }
            list.AddRange(dataEntities);
        }

        public ExtendedDataEntity[] FindByEntityKey(string entityKey)
        {
            ForWriteList<ExtendedDataEntity> list;
            if (entityKey == null || !this._rows.TryGetValue(entityKey, out list))
            {
                return new ExtendedDataEntity[0];
            }
            return list.ToArray();
        }
    }
}
