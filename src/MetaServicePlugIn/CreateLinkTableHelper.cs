/*
 * Generates the DDL and registration rows behind document link tracking. GenCreateLinkTableSQL and
 * GenAlertLinkTableSQL append CREATE or ALTER statements for a link table to a list owned by the
 * caller, and AddBillTrackerField appends per-tracker columns to that same list. These three
 * methods only queue statements and never run them. UpdateTrackerBillTable instead queries and
 * writes T_META_TRACKERBILLTABLE directly, registering each linked table of a form under an id
 * taken from a sequence. The column check reads a DataTable in the shape ADO.NET GetSchemaTable
 * returns, with one row per column and a ColumnName value.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    class CreateLinkTableHelper
    {
        #region 创建LinkTable
        /// <summary>
        /// Builds one CREATE TABLE statement. FLINKID is the clustered primary key and FSTABLEID is
        /// always INT. FSBILLID, FSID and the column named by parentEntity.EntryPkFieldName take
        /// the SQL type of the parent entity's key.
        /// </summary>
        internal static void GenCreateLinkTableSQL(Entity parentEntity, string tableName, ref List<SqlObject> batchSQL)
        {
            var fieldName = "FLINKID";
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.AppendLine(String.Format("CREATE TABLE {0} (", tableName));
            sbSQL.AppendLine(String.Format("{0} {1} NOT NULL,", fieldName, GetEntityPkFieldDbType(parentEntity)));
            sbSQL.AppendLine(String.Format("{0} INT NOT NULL DEFAULT(0),",
                "FSTABLEID"));
            sbSQL.AppendLine(String.Format("{0} {1} NOT NULL DEFAULT(0),",
                "FSBILLID",
                GetEntityPkFieldDbType(parentEntity)));
            sbSQL.AppendLine(String.Format("{0} {1} NOT NULL DEFAULT(0), ",
                "FSID",
                GetEntityPkFieldDbType(parentEntity)));
            sbSQL.AppendLine(String.Format("{0} {1} NOT NULL,",
                parentEntity.EntryPkFieldName, GetEntityPkFieldDbType(parentEntity)));
            // The constraint name drops the first two characters of tableName, so the name needs
            // at least two; for example T_SAL_LK gives PK_SAL_LK.
            sbSQL.AppendLine(string.Format("CONSTRAINT PK_{0} PRIMARY KEY CLUSTERED ({1})", tableName.Substring(2), fieldName));
            sbSQL.AppendLine(");");

            batchSQL.Add(new SqlObject(sbSQL.ToString(), new List<SqlParam>()));
        }
        /// <summary>
        /// Maps the entity's key CLR type to a column type: long gives BIGINT and string gives
        /// VARCHAR(36). Every other type, int included, falls back to INT.
        /// </summary>
        public static string GetEntityPkFieldDbType(Entity entity)
        {
            string pkType;
            if (entity.PkFieldType == typeof(long))
            {
                pkType = "BIGINT";
            }
            else if (entity.PkFieldType == typeof(string))
            {
                pkType = "VARCHAR(36)";
            }
            else
            {
                pkType = "INT";
            }
            return pkType;
        }
        /// <summary>
        /// These columns are added as NOT NULL with a default of 0, so existing rows are filled.
        /// FSID is always INT here, whatever the parent key type.
        /// </summary>
        internal static void GenAlertLinkTableSQL(DataTable tableSchema, string tableName, ref List<SqlObject> batchSQL)
        {
            // Each column is checked separately, so running this against a schema that already has
            // both columns queues nothing.
            if (!ExistsFieldInTableSchema(tableSchema, "FSTABLEID"))
            {
                AddField(tableName, "FSTABLEID INT NOT NULL DEFAULT(0)", ref batchSQL);
            }
            if (!ExistsFieldInTableSchema(tableSchema, "FSID"))
            {
                AddField(tableName, "FSID INT NOT NULL DEFAULT(0)", ref batchSQL);
            }
        }
        /// <summary>
        /// Returns false for a null schema or an empty name instead of throwing.
        /// </summary>
        private static bool ExistsFieldInTableSchema(DataTable tableSchema, string fieldName)
        {
            Boolean exists = false;
            if (tableSchema != null && !string.IsNullOrEmpty(fieldName))
            {
                // Makes the ColumnName filter ignore case, so a lookup for FSID matches a column
                // reported as fsid. This changes the table that was passed in.
                tableSchema.CaseSensitive = false;
                DataRow[] dataRows = tableSchema.Select("ColumnName = '" + fieldName + "'");
                if (dataRows.Length > 0)
                {
                    exists = true;
                }
            }
            return exists;
        }

        /// <summary>
        /// Nothing is appended after the column text, so the caller must put nullability and
        /// defaults inside fieldName.
        /// </summary>
        private static void AddField(string tableName, string fieldName, ref List<SqlObject> batchSQL)
        {
            string strSql = string.Format("ALTER TABLE {0} ADD {1};", tableName, fieldName);
            batchSQL.Add(new SqlObject(strSql, new List<SqlParam>()));
        }
        #endregion

        #region 追踪单据表
        /// <summary>
        /// Works only for forms whose link settings need a link table. The tables gathered are the
        /// parent table of each link entity that names a parent, plus the table of entity 0, which
        /// is added if not already in the list.
        /// </summary>
        internal static void UpdateTrackerBillTable(Context context, BusinessInfo info)
        {
            // 更新数据之前都需要判断一下当前库是否已经更新过了，如果已经存在指定的数则无需再重复插入
            if (!info.GetForm().LinkSet.IsNeedLinkTable)
            {
                return;
            }

            var formId = info.GetForm().Id;
            var tableName = info.GetEntity(0).TableName;

            List<string> tableNames = new List<string>();

            foreach (var entity in info.GetForm().LinkSet.LinkEntitys)
            {
                if (string.IsNullOrWhiteSpace(entity.ParentEntityKey))
                {
                    continue;
                }

                var parentEntity = info.GetEntity(entity.ParentEntityKey);

                if (parentEntity != null && !string.IsNullOrWhiteSpace(parentEntity.TableName))
                {
                    tableNames.Add(parentEntity.TableName);
                }
            }

            if (!tableNames.Contains(tableName))
            {
                tableNames.Add(tableName);
            }

            var sqlList = new List<SqlObject>();

            // Loads the tables already registered for this form id, so that only unregistered
            // names get an id and an INSERT.
            var qryTable = string.Format(@"SELECT FTABLEID,FTABLENAME FROM {0} WHERE FOBJECTTYPEID = @FOBJECTTYPEID", "T_META_TRACKERBILLTABLE");

            var Params = new List<SqlParam>();
            Params.Add(new SqlParam("@FOBJECTTYPEID", System.Data.DbType.AnsiString, formId));
            var data = DBUtils.ExecuteEnumerable(context, qryTable, CommandType.Text, Params.ToArray())
                .Select(p => new { TableId = DBReaderUtils.GetValue<int>(p, 0), TableName = DBReaderUtils.GetValue<string>(p, 1) });

            var eTable = new Dictionary<int, string>();

            // 对比已存在的数据
            for (int i = tableNames.Count - 1; i >= 0; i--)
            {
                // Walking backwards means that removing a matched name never shifts an entry still
                // to be visited. For example, with [T_A, T_B] where T_B is registered, i = 1
                // removes T_B and i = 0 still checks T_A.
                var tab = data.FirstOrDefault(t => t.TableName == tableNames[i]);
                if (tab != null)
                {
                    eTable[tab.TableId] = tab.TableName;
                    tableNames.Remove(tableNames[i]);
                }
            }

            if (tableNames.Count > 0)
            {
                IDBService dbService = new DBService();
                // Reserves one sequence id per remaining name, and ids[i] pairs with
                // tableNames[i]; a blank name leaves its reserved id unused.
                var ids = dbService.GetSequenceInt32(context, "T_META_TRACKERBILLTABLE", tableNames.Count);
                for (int i = 0; i < tableNames.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(tableNames[i]))
                    {
                        // Only the integer id from the sequence is formatted into the text; the
                        // table name and the form id go in as parameters.
                        var insertSql = string.Format(@"INSERT INTO {0} (FTABLEID, FTABLENAME, FOBJECTTYPEID) VALUES ({1},@FTABLENAME,@FOBJECTTYPEID)", "T_META_TRACKERBILLTABLE", ids[i]);
                        var insertParams = new List<SqlParam>();
                        insertParams.Add(new SqlParam("@FTABLENAME", System.Data.DbType.AnsiString, tableNames[i]));
                        insertParams.Add(new SqlParam("@FOBJECTTYPEID", System.Data.DbType.AnsiString, info.GetForm().Id));
                        sqlList.Add(new SqlObject(insertSql, insertParams));
                    }
                }
            }

            if (sqlList.Count > 0)
            {
                // These INSERTs run here against the given context, unlike the statements the
                // batch-building methods in this class only queue.
                DBUtils.ExecuteBatch(context, sqlList);
            }
        }

        /// <summary>
        /// Returns the table of the field named by WriteFieldKey, or an empty string when the key
        /// is empty or the business info has no such field.
        /// </summary>
        private static string GetFieldTableName(BusinessInfo info, BillTrackerElement t)
        {
            if (string.IsNullOrEmpty(t.WriteFieldKey))
            {
                return string.Empty;
            }
            if (info.GetField(t.WriteFieldKey) == null)
            {
                return string.Empty;
            }
            return info.GetField(t.WriteFieldKey).TableName;
        }

        /// <summary>
        /// 追加追踪字段
        /// </summary>
        /// <param name="tableSchema"></param>
        /// <param name="linkentity"></param>
        /// <param name="batchSQL"></param>
        internal static void AddBillTrackerField(DataTable tableSchema, LinkEntity linkentity, BusinessInfo info, ref List<SqlObject> batchSQL)
        {
            var form = info.GetForm();
            // A form with no bill trackers gets no tracker columns.
            if (form.BillTrackers == null || form.BillTrackers.Count == 0)
            {
                return;
            }

            // 生成追踪字段语句
            foreach (var item in form.BillTrackers)
            {
                // tableSchema为空时，说明是新建：1、添加全部字段，2、维护单据追踪
                if (tableSchema == null)
                {
                    // A null schema means the link table is created in the same batch, so all
                    // three columns are added without checking. For a tracker key FBT the columns
                    // are FBTTRACKERID, FBTSSTATE and FBTAMOUNT.
                    AddField(linkentity.TableName, string.Format("{0} NVARCHAR(36) NULL", string.Format("{0}TRACKERID", item.Key)), ref batchSQL);
                    AddField(linkentity.TableName, string.Format("{0} NVARCHAR(100) NULL", string.Format("{0}SSTATE", item.Key)), ref batchSQL);
                    AddField(linkentity.TableName, string.Format("{0} DECIMAL(23, 10) NULL", string.Format("{0}AMOUNT", item.Key)), ref batchSQL);
                    continue;
                }

                // For an existing table only the missing columns are queued, so saving again adds
                // nothing for these three names.
                if (!ExistsFieldInTableSchema(tableSchema, string.Format("{0}TRACKERID", item.Key)))
                {
                    AddField(linkentity.TableName, string.Format("{0} NVARCHAR(36) NULL", string.Format("{0}TRACKERID", item.Key)), ref batchSQL);
                }
                if (!ExistsFieldInTableSchema(tableSchema, string.Format("{0}SSTATE", item.Key)))
                {
                    AddField(linkentity.TableName, string.Format("{0} NVARCHAR(100) NULL", string.Format("{0}SSTATE", item.Key)), ref batchSQL);
                }
                if (!ExistsFieldInTableSchema(tableSchema, string.Format("{0}AMOUNT", item.Key)))
                {
                    AddField(linkentity.TableName, string.Format("{0} DECIMAL(23, 10) NULL", string.Format("{0}AMOUNT", item.Key)), ref batchSQL);
                }
            }
        }
        #endregion
    }
}
