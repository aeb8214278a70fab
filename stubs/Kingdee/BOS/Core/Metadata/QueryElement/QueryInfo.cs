// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryElement.QueryInfo: the query a form's metadata gives, its tables (one an entity) and its columns (one a field).
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public class QueryInfo
    {
        public QueryInfo(BusinessInfo businessInfo)
        {
            this.Businessinfo = businessInfo;
            this.SelectFields = new List<SelectField>();
            this.EntityTables = new List<EntityTable>();
            this.SelectRefFieldsMap = new Dictionary<string, List<SelectField>>(StringComparer.OrdinalIgnoreCase);
            if (businessInfo == null)
            {
                return;
            }
            List<Entity> entities = businessInfo.Entrys;
            for (int i = 0; i < entities.Count; i++)
            {
                Entity entity = entities[i];
                this.EntityTables.Add(new EntityTable
                {
                    Key = entity.Key,
                    TableName = entity.TableName,
                    TableNameAs = string.IsNullOrEmpty(entity.TableAlias) ? "t" + i : entity.TableAlias,
                    EntryPkFieldName = entity.EntryPkFieldName,
                    Seq = i,
                    PkFieldName = businessInfo.GetForm() == null ? null : businessInfo.GetForm().PkFieldName
                });
            }
            // The keys are columns of the query too: the form's key on its head (FID), an entry's as <entity key>_<key column>.
            foreach (EntityTable table in this.EntityTables.Where(t => !string.IsNullOrEmpty(t.EntryPkFieldName)))
            {
                string key = entities[table.Seq] is EntryEntity ? table.Key + "_" + table.EntryPkFieldName : table.PkFieldName;
                if (key != null && (table.Seq == 0 || entities[table.Seq] is EntryEntity))
                {
                    this.AddSelectedField(new SelectField
                    {
                        Key = key,
                        FieldName = key,
                        FullFieldName = table.TableNameAs + "." + table.EntryPkFieldName,
                        FieldType = SqlStorageType.SqlBigInt,
                        PropertyType = typeof(long),
                        EntityTable = table
                    });
                }
                // An entry's sequence is a column too, as <entity key>_<sequence key>.
                EntryEntity entry = entities[table.Seq] as EntryEntity;
                if (entry != null && !string.IsNullOrEmpty(entry.SeqFieldKey) && businessInfo.GetField(entry.SeqFieldKey) == null)
                {
                    this.AddSelectedField(new SelectField { Key = table.Key + "_" + entry.SeqFieldKey, FieldName = table.Key + "_" + entry.SeqFieldKey, FullFieldName = table.TableNameAs + "." + entry.SeqFieldKey, FieldType = SqlStorageType.SqlInt, PropertyType = typeof(int), EntityTable = table });
                }
            }
            // An entity's multi-language texts are read from its <table>_L, keyed by the entity's own key column.
            foreach (EntityTable owner in this.EntityTables.Where(t => entities[t.Seq].Fields.Any(f => f is MultiLangTextField)).ToList())
            {
                string key = string.IsNullOrEmpty(owner.EntryPkFieldName) ? owner.PkFieldName : owner.EntryPkFieldName;
                this.EntityTables.Add(new EntityTable { Key = owner.Key + "_L", TableName = owner.TableName + "_L", TableNameAs = owner.TableNameAs + "_L", EntryPkFieldName = key, PkFieldName = key, Seq = entities.Count + owner.Seq, Owner = owner });
            }
            foreach (Field field in businessInfo.GetFieldList().Where(f => !string.IsNullOrEmpty(f.FieldName)))
            {
                EntityTable table = this.EntityTables.FirstOrDefault(t => field.Entity != null && t.Key == field.Entity.Key + (field is MultiLangTextField ? "_L" : "")) ?? this.EntityTables.FirstOrDefault();
                this.AddSelectedField(new SelectField
                {
                    Key = field.Key,
                    FieldName = field.Key,
                    FullFieldName = table == null ? field.FieldName : table.TableNameAs + "." + field.FieldName,
                    FieldType = (SqlStorageType)field.FieldType,
                    PropertyType = typeof(object),
                    EntityTable = table,
                    Field = field,
                    Caption = field.Name
                });
            }
        }

        public BusinessInfo Businessinfo { get; private set; }

        public List<SelectField> SelectFields { get; private set; }

        public List<EntityTable> EntityTables { get; private set; }

        // The columns read through each look-up field, by the field's key.
        public Dictionary<string, List<SelectField>> SelectRefFieldsMap { get; private set; }

        public SelectField FormIdField { get; set; }

        public SelectField IsolationOrgField { get; set; }

        // The table of that entity; null when the query has none.
        public EntityTable GetEntityTable(string entityKey)
        {
            return this.EntityTables.FirstOrDefault(t => string.Equals(t.Key, entityKey, StringComparison.OrdinalIgnoreCase));
        }

        public SelectField GetSelectField(string key)
        {
            return this.SelectFields.FirstOrDefault(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public void AddSelectedField(SelectField selectField)
        {
            this.SelectFields.Add(selectField);
            if (selectField.Key != null && selectField.Key.Contains("."))
            {
                List<SelectField> refs;
                if (!this.SelectRefFieldsMap.TryGetValue(selectField.RealKey, out refs))
                {
                    refs = new List<SelectField>();
                    this.SelectRefFieldsMap[selectField.RealKey] = refs;
                }
                refs.Add(selectField);
            }
        }
    }
}
