// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.Sheets: sheets keyed by their id, with the stored snapshots they were read from.
using System.Collections;
using System.Collections.ObjectModel;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class Sheets<T> : KeyedCollection<string, Sheet<T>> where T : IDbIdentifier<T>
    {
        public Sheets()
        {
        }

        public Sheets(IList dbList)
        {
            this.DbList = dbList;
        }

        public IList DbList { get; set; }

        // Drops the sheets that hold no rows.
        public void DeleteEmptyRows()
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].Rows.Count == 0)
                {
                    this.RemoveAt(i);
                }
            }
        }

        protected override string GetKeyForItem(Sheet<T> item)
        {
            return item.Id;
        }
    }
}
