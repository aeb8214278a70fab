/*
 * Per-user sets of warning row primary values. The collection maps a long key to a set, and each
 * set maps a primary value string to the row carrying it. Each set also holds a UserMember, a
 * PrimaryKey and an all-rows flag.
 */
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.WorkflowMember;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn
{
    public class UserWarnDataPrimayValueCollection : Dictionary<long, UserWarnDataPrimayValue>
    {
        public UserWarnDataPrimayValueCollection()
        { }
    }
    public class UserWarnDataPrimayValue : Dictionary<string, RowDataPrimaryValue>
    {
        public UserWarnDataPrimayValue() { }

        public string PrimaryKey { get; set; }
        public UserMember UserMember { get; set; }
        public bool IsAllRowData { get; set; }

        public void TryAdd(RowDataPrimaryValue rowDataPrimaryValue)
        {
            // The first entry for a value wins, and later duplicates are ignored rather than
            // overwriting it; a null Value makes ContainsKey throw ArgumentNullException.
            if (!this.ContainsKey(rowDataPrimaryValue.Value))
                this[rowDataPrimaryValue.Value] = rowDataPrimaryValue;
        }

        public bool Contians(string primaryValue)
        {
            return this.ContainsKey(primaryValue);
        }
    }

    public class RowDataPrimaryValue
    {
        public RowDataPrimaryValue(WarnRowData rowData, string value)
        {
            this.WarnRowData = rowData;
            this.Value = value;

        }
        /// <summary>
        /// This constructor leaves WarnRowData null, so readers get only the value.
        /// </summary>
        public RowDataPrimaryValue( string value)
        {
            this.Value = value;

        }

        public WarnRowData WarnRowData { get; private set; }
        public string Value { get; private set; }
    }
}
