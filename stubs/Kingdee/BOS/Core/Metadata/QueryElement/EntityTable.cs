// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryElement.EntityTable: a table of a query, with the alias it has in the query's SQL.
namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public class EntityTable
    {
        public string Key { get; set; }

        public string TableName { get; set; }

        public string TableNameAs { get; set; }

        public string EntryPkFieldName { get; set; }

        // The table's place in its query; the head table is 0.
        public int Seq { get; set; }

        // The form's primary key column, which every table of the form holds.
        public string PkFieldName { get; set; }

        // For a language table (<table>_L): the entity table whose texts it holds.
        public EntityTable Owner { get; set; }

        public string PkFullFieldName
        {
            get { return string.IsNullOrEmpty(this.PkFieldName) ? string.Empty : this.TableNameAs + "." + this.PkFieldName; }
        }

        public string EntryPkFullFieldName
        {
            get { return string.IsNullOrEmpty(this.EntryPkFieldName) ? string.Empty : this.TableNameAs + "." + this.EntryPkFieldName; }
        }
    }
}
