// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.TableDefineCollection: the business-flow table definitions, found by form and entity or by table number.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class TableDefineCollection : Collection<TableDefine>
    {
        public TableDefineCollection()
        {
        }

        public TableDefineCollection(IList<TableDefine> items)
            : base(new List<TableDefine>(items))
        {
        }

        public PkSnapshot PkSnapshot { get; set; }

        public bool TryGetTableDefine(string formId, string entityKey, out TableDefine result)
        {
            result = this.FirstOrDefault(t => string.Equals(t.FormId, formId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(t.EntityKey, entityKey, StringComparison.OrdinalIgnoreCase));
            return result != null;
        }

        public bool TryGetTableDefine(string tableNumber, out TableDefine result)
        {
            result = this.FirstOrDefault(t => string.Equals(t.TableNumber, tableNumber, StringComparison.OrdinalIgnoreCase));
            return result != null;
        }

        // A new definition for the entity's table, its number being the table name.
        public TableDefine AddTableDefine(TableDefineType type, string formId, string entityKey, string tableName)
        {
            TableDefine result = new TableDefine(new DynamicObject(type))
            {
                FormId = formId,
                EntityKey = entityKey,
                TableName = tableName,
                TableNumber = tableName
            };
            this.Add(result);
            return result;
        }
    }
}
