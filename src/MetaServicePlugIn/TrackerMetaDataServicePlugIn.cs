/*
 * Keeps a state tracker's database tables in step with its metadata and moves its localized names
 * to and from resource data. After a save, UpdateTrackerTable looks up the tracker table in
 * KSQL_USERTABLES and reads its column schema. It then queues either a CREATE TABLE with five
 * columns per state or ALTER statements for the columns still missing. Next it verifies the
 * table's sequence and queues a snapshot table if that table is absent, running the whole batch at
 * the end. The resource methods read and write the tracker, state and link names for one locale
 * under keys shaped typeId.className.propertyName.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    public class TrackerMetaDataServicePlugIn : AbstractMetadtaServicePlugIn
    {
        public TrackerMetaDataServicePlugIn(Context ctx, Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModel domainModel) : base(ctx, domainModel)
        {

        }

        /// <summary>
        /// 获取资源
        /// </summary>
        /// <param name="e"></param>
        public override void OnGetMetadataResource(GetMetadataResourceArgs e)
        {
            // Casts Metadata to TrackerMetaData, so this plug-in must only be used with tracker
            // metadata, or the cast throws InvalidCastException.
            e.ResourceData = GetResourceData(((TrackerMetaData)Metadata).Tracker, e.LocaleId);
        }
        /// <summary>
        /// 加载资源
        /// </summary>
        /// <param name="e"></param>
        public override void OnLoadMetadataResource(OnLoadMetadataResourceArgs e)
        {
            LoadResource(((TrackerMetaData)Metadata).Tracker, e.Resource, e.LocaleId);
        }

        /// <summary>
        /// Writes one item for the tracker name, then one per state and one per link. For a state
        /// with Id S1 the key is 1.S1.StateName. States and links share type id 1 and are told
        /// apart by the suffix.
        /// </summary>
        private ResourceData GetResourceData(StateTrackerElement el, int localeId)
        {
            ResourceData resourceData = new ResourceData();
            resourceData.AddItem(new ResItem
            {
                Name = GetResKey("0", "Tracker", "TrackerName"),
                Value = el.Name[localeId]
            });

            foreach (var state in el.States)
            {
                resourceData.AddItem(new ResItem
                {
                    Name = GetResKey("1", state.Id, "StateName"),
                    Value = state.Name[localeId]
                });
            }

            foreach (var link in el.Links)
            {
                resourceData.AddItem(new ResItem
                {
                    Name = GetResKey("1", link.Id, "LinkName"),
                    Value = link.Name[localeId]
                });
            }

            return resourceData;
        }

        /// <summary>
        /// Keys read here must match the ones GetResourceData writes for a name to round-trip; the
        /// state and link suffixes used here are "StateName" and "LinkName".
        /// </summary>
        private void LoadResource(StateTrackerElement tracker, ResourceData resource, int localeId)
        {
            string resKey = GetResKey("0", "Tracker", "TrackerName");
            // Each name for this locale is overwritten with whatever GetResourceValue returns for
            // its key.
            tracker.Name[localeId] = resource.GetResourceValue(resKey);

            foreach (var state in tracker.States)
            {
                resKey = GetResKey("1", state.Id, "StateName");
                state.Name[localeId] = resource.GetResourceValue(resKey);
            }

            foreach (var link in tracker.Links)
            {
                resKey = GetResKey("1", link.Id, "LinkName");
                link.Name[localeId] = resource.GetResourceValue(resKey);
            }
        }

        /// <summary>
        /// Joins the three parts with dots; for example ("0", "Tracker", "TrackerName") gives
        /// 0.Tracker.TrackerName.
        /// </summary>
        private string GetResKey(string typeId, string className, string propertyName)
        {
            return string.Format("{0}.{1}.{2}", typeId, className, propertyName);
        }

        /// <summary>
        /// 元数据保存后的事件
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void AfterSave(EventArgs eventArgs)
        {
            base.AfterSave(eventArgs);

            TrackerMetaData tracker = Metadata as TrackerMetaData;
            StateTrackerElement element = tracker.Tracker;
            UpdateTrackerTable(element);
        }

        private void UpdateTrackerTable(StateTrackerElement tracker)
        {
            List<SqlObject> batchSQL = new List<SqlObject>();

            // A tracker with no table name gets no tracker table, no sequence and no snapshot
            // table.
            if (StringUtils.IsEmpty(tracker.TableName)) { return; }

            // A null schema means the table is not yet listed in KSQL_USERTABLES.
            DataTable tableSchema = GetTableSchema(tracker.TableName);

            if (tableSchema == null)
            {
                GenCreateTrackerTableSQL(tracker, ref batchSQL);
            }
            else
            {
                GenAlertTrackerTableSQL(tracker, tableSchema, ref batchSQL);
            }

            if (tableSchema == null)
            {
                // The sequence check runs right away, before the queued CREATE TABLE is executed
                // at the end of this method.
                SequenceReader sequenceReader = new SequenceReader(this.Context);
                sequenceReader.VerifyAndCreateSequence(tracker.TableName, false);
            }
            else
            {
                // For an existing table the sequence flag follows the type of the FLINKID column:
                // Int32 passes false and Int64 passes true. Any other type, or no FLINKID column,
                // skips the check.
                DataRow[] dataRows = tableSchema.Select(String.Format("ColumnName = 'FLINKID'"));
                if (dataRows.Length > 0)
                {
                    if (((System.Type)dataRows[0]["DataType"]).Equals(typeof(Int32)))
                    {
                        SequenceReader sequenceReader = new SequenceReader(this.Context);
                        sequenceReader.VerifyAndCreateSequence(tracker.TableName, false);
                    }
                    else if (((System.Type)dataRows[0]["DataType"]).Equals(typeof(Int64)))
                    {
                        SequenceReader sequenceReader = new SequenceReader(this.Context);
                        sequenceReader.VerifyAndCreateSequence(tracker.TableName, true);
                    }
                }
            }

            // The snapshot table is only created here; an existing one is left unchanged.
            tableSchema = GetTableSchema(tracker.SnapshotTableName);
            if (tableSchema == null)
            {
                GenCreateSnapshotTableSQL(tracker.SnapshotTableName, ref batchSQL);
            }

            // All the DDL queued for the tracker and snapshot tables is sent in one ExecuteBatch
            // call, and only when something was queued.
            if (batchSQL != null && batchSQL.Count > 0)
            {
                DBUtils.ExecuteBatch(Context, batchSQL);
            }
        }

        /// <summary>
        /// Builds a two-column table keyed by FCId with an XMLTYPE body. The primary key name drops
        /// the first two characters of tableName, so the name needs at least two.
        /// </summary>
        private void GenCreateSnapshotTableSQL(string tableName, ref List<SqlObject> batchSQL)
        {
            string fieldName = "FCId";

            StringBuilder sbSQL = new StringBuilder();
            sbSQL.AppendLine(string.Format("CREATE TABLE {0} (", tableName));
            sbSQL.AppendLine(string.Format("{0} VARCHAR(50) NOT NULL,", fieldName));
            sbSQL.AppendLine(string.Format("{0} XMLTYPE NOT NULL,", "FXmlBody"));
            sbSQL.AppendLine(string.Format("CONSTRAINT PK_{0} PRIMARY KEY CLUSTERED ({1})", tableName.Substring(2), fieldName));
            sbSQL.AppendLine(");");

            batchSQL.Add(new SqlObject(sbSQL.ToString(), new List<SqlParam>()));
        }

        /// <summary>
        /// Creates FID as the clustered primary key plus FAMOUNT and FVERSION, then five columns
        /// per state. A state with key FA adds FA_TABLEID, FA_ID, FA_CID, FA_ISAUDIT and
        /// FA_ISINVALID, and the last two default to 0.
        /// </summary>
        private void GenCreateTrackerTableSQL(StateTrackerElement tracker, ref List<SqlObject> batchSQL)
        {
            string fieldName = "FID";

            StringBuilder sbSQL = new StringBuilder();
            sbSQL.AppendLine(string.Format("CREATE TABLE {0} (", tracker.TableName));

            sbSQL.AppendLine(string.Format("{0} INT NOT NULL,", fieldName));
            sbSQL.AppendLine(string.Format("{0} DECIMAL(23, 10) NULL,", "FAMOUNT"));
            sbSQL.AppendLine(string.Format("{0} INT NULL,", "FVERSION"));

            foreach (var state in tracker.States)
            {
                sbSQL.AppendLine(String.Format("{0}_TABLEID INT NULL,", state.Key));
                sbSQL.AppendLine(String.Format("{0}_ID INT NULL,", state.Key));
                sbSQL.AppendLine(String.Format("{0}_CID NVARCHAR(50) NULL,", state.Key));
                sbSQL.AppendLine(String.Format("{0}_ISAUDIT INT DEFAULT(0) NULL,", state.Key));
                sbSQL.AppendLine(String.Format("{0}_ISINVALID INT DEFAULT(0) NULL,", state.Key));
            }

            sbSQL.AppendLine(string.Format("CONSTRAINT PK_{0} PRIMARY KEY CLUSTERED ({1})", tracker.TableName.Substring(2), fieldName));
            sbSQL.AppendLine(");");

            batchSQL.Add(new SqlObject(sbSQL.ToString(), new List<SqlParam>()));

        }

        /// <summary>
        /// Queues only the per-state columns missing from the schema. Columns of states no longer
        /// in the tracker stay in place, and FID, FAMOUNT and FVERSION are not checked.
        /// </summary>
        private void GenAlertTrackerTableSQL(StateTrackerElement tracker, DataTable tableSchema, ref List<SqlObject> batchSQL)
        {
            foreach (var state in tracker.States)
            {
                if (!ExistsFieldInTableSchema(tableSchema, state.Key + "_TABLEID"))
                {
                    AddField(tracker.TableName, string.Format("{0}_TABLEID INT", state.Key), ref batchSQL);
                }
                if (!ExistsFieldInTableSchema(tableSchema, state.Key + "_ID"))
                {
                    AddField(tracker.TableName, string.Format("{0}_ID INT", state.Key), ref batchSQL);
                }
                if (!ExistsFieldInTableSchema(tableSchema, state.Key + "_CID"))
                {
                    AddField(tracker.TableName, string.Format("{0}_CID NVARCHAR(50)", state.Key), ref batchSQL);
                }
                if (!ExistsFieldInTableSchema(tableSchema, state.Key + "_ISAUDIT"))
                {
                    AddField(tracker.TableName, string.Format("{0}_ISAUDIT INT DEFAULT(0)", state.Key), ref batchSQL);
                }
                if (!ExistsFieldInTableSchema(tableSchema, state.Key + "_ISINVALID"))
                {
                    AddField(tracker.TableName, string.Format("{0}_ISINVALID INT DEFAULT(0)", state.Key), ref batchSQL);
                }
            }
        }

        /// <summary>
        /// Appends NULL after the column text, so fieldName must not carry its own nullability. For
        /// example FA_ISAUDIT INT DEFAULT(0) becomes ALTER TABLE t ADD FA_ISAUDIT INT DEFAULT(0)
        /// NULL;.
        /// </summary>
        private void AddField(string tableName, string fieldName, ref List<SqlObject> batchSQL)
        {
            string strSql = string.Format("ALTER TABLE {0} ADD {1} NULL;", tableName, fieldName);
            batchSQL.Add(new SqlObject(strSql, new List<SqlParam>()));
        }

        /// <summary>
        /// Only queues the DROP COLUMN statement, which runs when the batch is executed.
        /// </summary>
        private void DropField(string tableName, string columnName, ref List<SqlObject> batchSQL)
        {
            var strSql = string.Format("ALTER TABLE {0} DROP COLUMN {1};", tableName, columnName);
            batchSQL.Add(new SqlObject(strSql, new List<SqlParam>()));
        }

        private bool ExistsFieldInTableSchema(DataTable tableSchema, string fieldName)
        {
            Boolean exists = false;
            if (tableSchema != null && !string.IsNullOrEmpty(fieldName))
            {
                // Makes the ColumnName filter ignore case by changing the schema table that was
                // passed in.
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
        /// Returns true for an empty name and for the fixed columns FID, FAMOUNT and FVERSION.
        /// Otherwise it takes the text before the first underscore and looks for a state with that
        /// key, ignoring case, so FA_CID passes when a state FA exists.
        /// </summary>
        private bool ExistsColumnInStateFields(StateTrackerElement tracker, string columnName)
        {
            bool ret;   
            ret = true;
            columnName = columnName.ToUpperInvariant();
            if (!string.IsNullOrEmpty(columnName) && columnName != "FID" && columnName != "FAMOUNT" && columnName != "FVERSION")
            {
                BusinessStateElement businessStateElement = tracker.States.FirstOrDefault<BusinessStateElement>((BusinessStateElement t) => t.Key.ToUpperInvariant() == columnName.Substring(0, columnName.IndexOf('_')));
                if (businessStateElement == null)
                    ret = false;
            }
            return ret;
        }

        private DataTable GetTableSchema(string tableName)
        {
            if (!this.ExitsTable(tableName))
            {
                return null;
            }

            // WHERE 1=0 returns no rows, but the reader still exposes the column list.
            // GetSchemaTable gives one row per column with ColumnName and DataType, which the
            // checks above read.
            var sql = string.Format("SELECT * FROM {0} WHERE 1=0", tableName);
            using (var reader = DBUtils.ExecuteReader(this.Context, sql))
            {
                return reader.GetSchemaTable();
            }
        }

        /// <summary>
        /// Returns false for an empty name without querying. Otherwise any row in KSQL_USERTABLES
        /// with that exact name means the table exists, and the loop stops at the first such row.
        /// </summary>
        private bool ExitsTable(string tableName)
        {
            Boolean exists = false;
            if (StringUtils.IsEmpty(tableName))
            {
                return exists;
            }

            string strSQl = " SELECT * FROM KSQL_USERTABLES WHERE KSQL_TABNAME = @TABNAME ";
            SqlParam[] paras = new SqlParam[] { new SqlParam("@TABNAME", DbType.AnsiString, tableName) };
            foreach (IDataRecord record in DBUtils.ExecuteEnumerable(this.Context, strSQl, CommandType.Text, paras))
            {
                exists = true;
                break;
            }
            return exists;
        }
    }
}
