/*
 * Keeps one hash table per form id for recording hash values. GetHashCompareTable reads the form's
 * table name from T_BOS_HASHTABLERELATION; when there is none, CreateBOSHashTable builds a new
 * table and registers it there. InsertHashTable then adds hash values to a named table, using ids
 * from that table's sequence: one row goes in by plain insert, several by bulk insert. Form ids
 * are upper-cased on both lookup and registration, so case differences map to the same relation
 * row.
 */
using Kingdee.BOS.App.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.WebAPI
{
    public class HashCompareService
    {
        public string GetHashCompareTable(Context ctx, string formId)
        {
            string hashRelaTable = "select FHashTable from T_BOS_HASHTABLERELATION where FFormId =@formId";
            SqlParam param = new SqlParam("@formId", KDDbType.AnsiString, formId.ToUpperInvariant());
            string hashTable = string.Empty;
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, hashRelaTable, param))
            {
                if (dr.Read())
                {
                    hashTable = Convert.ToString(dr["FHashTable"]);
                }

                dr.Close();
            }

            // 不存在，则创建
            if (hashTable.Length == 0)
            {
                hashTable = this.CreateBOSHashTable(ctx, formId);
            }

            return hashTable;
        }

        private string CreateBOSHashTable(Context ctx, string formId)
        {
            // The name is T_BOS_ plus the current tick count. Ticks 638400000000000000 give table
            // T_BOS_638400000000000000, key PK_BOS_638400000000000000 and index
            // IDX_638400000000000000_HA.
            long ticks = DateTime.Now.Ticks;
            string tableName = "T_BOS_" + ticks.ToString();

            List<string> ddlList = new List<string>();

            // 1. 创建分录表
            string ddl = string.Format(@"
            IF NOT EXISTS (SELECT 1 FROM KSQL_USERTABLES WHERE KSQL_TABNAME = '{0}') 
 CREATE TABLE {0} (
FID INT DEFAULT 0 NOT NULL,
FCREATEDATE DATETIME,
FHASHVALUE VARCHAR(100) DEFAULT ' ' NOT NULL 
);", tableName);

            ddlList.Add(ddl);

            // 2.主键
            string pkName = "PK_" + tableName.Replace("T_", string.Empty);
            string pkConstraint = string.Format("EXEC P_ALTERPK '{0}', '{1}', 'FID', '1';", pkName, tableName);
            ddlList.Add(pkConstraint);

            // 3.索引--hash值唯一
            string idxName = "IDX_" + tableName.Replace("T_BOS_", string.Empty) + "_HA";
            // The unique index on FHASHVALUE makes the database reject a hash value already stored
            // in this table.
            string idxDdl = string.Format(@"IF NOT EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}') CREATE UNIQUE INDEX {0} ON {1} (FHASHVALUE);", idxName, tableName);
            ddlList.Add(idxDdl);

            // 执行
            DBUtils.ExecuteBatch(ctx, ddlList, 1);

            SequenceReader reader = new SequenceReader(ctx);
            var ids = reader.GetSequence("T_BOS_HASHTABLERELATION", 1).ToList();
            // The relation row is written only when exactly one sequence id comes back. The new
            // table name is returned either way.
            if (ids.Count == 1)
            {
                string headsql = @"INSERT INTO T_BOS_HASHTABLERELATION(FID,FFORMID,FHASHTABLE) VALUES(@FID,@FFORMID,@FHASHTABLE);";
                List<SqlParam> paramters = new List<SqlParam>();
                paramters.Add(new SqlParam("@FID", KDDbType.Int32, ids[0]));
                paramters.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId.ToUpperInvariant()));
                paramters.Add(new SqlParam("@FHASHTABLE", KDDbType.AnsiString, tableName));
                DBUtils.Execute(ctx, headsql, paramters);
            }

            return tableName;
        }

        public void InsertHashTable(Context ctx, string tableName, List<string> hashValue)
        {
            // Null or empty input inserts nothing.
            if (hashValue == null || hashValue.Count == 0)
            {
                return;
            }

            // The name is spliced into SQL text, so anything other than letters, digits and
            // underscores is refused.
            if (!string.IsNullOrEmpty(tableName) && !Regex.IsMatch(tableName, "^[A-Za-z0-9_]+$"))
            {
                throw new ArgumentException("Invalid table name.", "tableName");
            }

            SequenceReader reader = new SequenceReader(ctx);
            // Asks for one id per hash value, taken from the sequence named after the target
            // table.
            var ids = reader.GetSequence(tableName, hashValue.Count).ToList();
            // A single returned id, the one-value case, takes a parameterized insert. Otherwise
            // each value gets a row in an in-memory table, paired by position with the ids, and
            // all rows go in one bulk insert.
            if (ids.Count == 1)
            {
                string headsql = string.Format(@"INSERT INTO {0}(FID,FCREATEDATE,FHASHVALUE) VALUES(@FID,@FCREATEDATE,@FHASHVALUE);", tableName);
                List<SqlParam> paramters = new List<SqlParam>();
                paramters.Add(new SqlParam("@FID", KDDbType.Int32, ids[0]));
                paramters.Add(new SqlParam("@FCREATEDATE", KDDbType.DateTime, DateTime.Now));
                paramters.Add(new SqlParam("@FHASHVALUE", KDDbType.AnsiString, hashValue[0]));
                DBUtils.Execute(ctx, headsql, paramters);
            }
            else
            {
                DataTable hashVauleTable = GetHashTable(tableName);

                int seq = 0;
                foreach (var hashv in hashValue)
                {
                    DataRow row = hashVauleTable.NewRow();
                    hashVauleTable.Rows.Add(row);
                    row["FID"] = ids[seq];
                    row["FCREATEDATE"] = DateTime.Now;
                    row["FHASHVALUE"] = hashv;
                    seq++;
                }

                DBUtils.BulkInserts(ctx, hashVauleTable);
            }

        }

        /// <summary>
        /// Builds an empty DataTable named after the target, with three columns matching those
        /// CreateBOSHashTable defines. Its name is the only place the target table appears in the
        /// bulk insert call.
        /// </summary>
        private DataTable GetHashTable(string tableName)
        {
            DataTable table = new DataTable(tableName);
            DataColumn column = new DataColumn();

            column.DataType = System.Type.GetType("System.Int32");
            column.ColumnName = "FID";
            table.Columns.Add(column);


            column = new DataColumn();
            column.DataType = Type.GetType("System.DateTime");
            column.ColumnName = "FCREATEDATE";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = Type.GetType("System.String");
            column.ColumnName = "FHASHVALUE";
            table.Columns.Add(column);

            return table;
        }
    }
}
