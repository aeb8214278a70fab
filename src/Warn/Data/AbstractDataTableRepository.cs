/*
 * Buffers new rows in an in-memory DataTable built by the subclass and writes them to the database
 * with bulk inserts. CreateNewRow adds each row, fills its primary key when PKName is set, and
 * flushes the buffer into a fresh table once it grows past Max_Rows. Save writes whatever is still
 * buffered, so callers must call it after the last row.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using System;
using System.Linq;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    public abstract class AbstractDataTableRepository : IDataRepository<DataRow>
    {
        public const int Max_Rows = 1000;

        private DataTable _data;

        public Context DBContext
        {
            get;
            private set;
        }

        /// <summary>
        /// CreateData is called here, before the body of a derived constructor runs, so an override
        /// must not rely on fields that the derived constructor sets. A null table throws
        /// InvalidOperationException.
        /// </summary>
        public AbstractDataTableRepository(Context ctx)
        {
            this.DBContext = ctx;
            _data = CreateData();
            if (_data == null)
            {
                throw new InvalidOperationException("");
            }
        }

        public abstract DataTable CreateData();

        public virtual string TableName
        {
            get
            {
                return _data.TableName;
            }
        }

        public virtual string PKName
        {
            get
            {
                return null;
            }
        }

        public virtual DataRow CreateNewRow()
        {
            // The flush starts only when the count exceeds Max_Rows, so a batch holds up to 1001
            // rows. Save does not clear the table, and a new one from CreateData takes its place.
            if (_data.Rows.Count > Max_Rows)
            {
                this.Save();
                _data = CreateData();               
            }
            var dataRow = _data.NewRow();
            if (PKName != null)
            {
                dataRow[PKName] = CreatePKId();              
            }
            Add(dataRow);
            return dataRow;
        }

        protected virtual object CreatePKId()
        {
            return null;
        }

        /// <summary>
        /// The ID sequences are keyed by TableName.
        /// </summary>
        public int[] CreateNewIDs(int count)
        {
            return ServiceFactory.GetDBService(DBContext).GetSequenceInt32(DBContext, TableName, count);
        }

        public long[] CreateNewInt64IDs(int count)
        {
            return ServiceFactory.GetDBService(DBContext).GetSequenceInt64(DBContext, TableName, count).ToArray();
        }

        public string[] CreateNewGuidIDs(int count)
        {
            return ServiceFactory.GetDBService(DBContext).GetSequenceString(count);
        }

        public int Count
        {
            get
            {
                if (_data != null)
                {
                    return _data.Rows.Count;
                }
                return 0;
            }
        }

        public void Add(DataRow t)
        {
            _data.Rows.Add(t);
        }

        public void Save()
        {
            // An empty buffer skips the database call.
            if (_data != null && _data.Rows.Count > 0)
            {
                DBUtils.BulkInserts(this.DBContext, _data);
            }
        }
    }
}
