// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryElement.SelectField: a column of a query, the field it reads and the table it stands in.
using System;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public class SelectField
    {
        public string Key { get; set; }

        // The column's name in the query's result.
        public string FieldName { get; set; }

        // The column as the SQL names it: "alias.column".
        public string FullFieldName { get; set; }

        public SqlStorageType FieldType { get; set; }

        public Type PropertyType { get; set; }

        public EntityTable EntityTable { get; set; }

        public Field Field { get; set; }

        public LocaleValue Caption { get; set; }

        // Where the column shows (VisibleFlag, Enu_SelectFieldVisble bits): shown and filterable unless the query says otherwise.
        public int Visible { get; set; } = VisibleFlag.Show | Enu_SelectFieldVisble.FilterVisible;

        public int DatabaseType
        {
            get { return this.Field == null ? 0 : this.Field.DatabaseType; }
        }

        // The column as a select list names it: "alias.column AS FieldName".
        public string GetSelectFieldName()
        {
            return this.FullFieldName + " AS " + this.FieldName;
        }

        // The column as a select list names it, without an alias.
        public string GetSelectFieldNameNoAs()
        {
            return this.FullFieldName;
        }

        // The key of the form field the column comes from ("FCustId" for "FCustId.FName").
        public string RealKey
        {
            get
            {
                string key = this.Key ?? string.Empty;
                int dot = key.IndexOf('.');
                return dot < 0 ? key : key.Substring(0, dot);
            }
        }
    }
}
