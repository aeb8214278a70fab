// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.ObjectTypeRefTable: the forms a form refers to, and the columns it refers to them by.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class ObjectTypeRefTable : AbstractPreInsertData
    {
        public string ObjectTypeId { get; set; }

        public List<ObjectTypeRefDetail> items { get; set; } = new List<ObjectTypeRefDetail>();

        // A detail of the same referred form, table and column is there already.
        public bool ContainRefDetail(ObjectTypeRefDetail detail)
        {
            return this.items.Exists(d => string.Equals(d.RefObjectTypeId, detail.RefObjectTypeId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(d.TableName, detail.TableName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(d.FieldName, detail.FieldName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
