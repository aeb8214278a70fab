// Stand-in for the platform's Kingdee.BOS.Core.List.ListSelectedRow: one row a user picked in a list (bill key, entry key, row index, form).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.List
{
    [Serializable]
    public class ListSelectedRow
    {
        public ListSelectedRow(string primaryKeyValue, string entryPrimaryKeyValue, int rowKey, string formId)
        {
            this.PrimaryKeyValue = primaryKeyValue;
            this.EntryPrimaryKeyValue = entryPrimaryKeyValue;
            this.RowKey = rowKey;
            this.FormID = formId;
            this.FieldValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string PrimaryKeyValue { get; set; }

        public string EntryPrimaryKeyValue { get; set; }

        public string EntryEntityKey { get; set; }

        public int RowKey { get; set; }

        public string FormID { get; set; }

        public string BillNo { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        // Keys of further entities (a sub-entry's key by its entity key).
        public Dictionary<string, string> FieldValues { get; private set; }
    }
}
