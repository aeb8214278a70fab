/*
 * Checks that each stored entity table has an index on the column linking it to its parent row,
 * and that each multi-language "_L" table has an index on its key plus FLOCALEID. Check looks only
 * at bill and basic-data forms, and only on SQL Server or Oracle. It picks a dialect query that
 * lists a table's index columns and calls CheckExistsIndex for each table and column set. Each
 * missing index becomes a repairable result whose RepairParameters hold the table and column names
 * separated by commas. Repair parses those parameters, builds guarded CREATE INDEX statements
 * through RepairIndex, and runs them as one batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 检查外键是否存在相应的索引
    /// </summary>
    public class DbForeignKeyIndexBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public DbForeignKeyIndexBosCheck()
        {
            // CheckItem gives the name and description under which this check and its results are
            // listed.
            this.CheckItem = new BosCheckInfo()
            {
                Name = "外键索引检测",
                Desc = "检查外键是否存在相应的索引;多语言表是否存在外键+语言ID的组合索引"
            };
        }

        /// <summary>
        /// 检测
        /// </summary>
        public override void Check()
        {
            // The base work runs first, and a pending cancellation then ends the check before any
            // database query is sent.
            base.Check();
            if (base.IsCancellationRequested())
            {
                return;
            }

            // Whichever dialect is chosen, the query must return the index column name as its
            // second column, because CheckExistsIndex reads only that field.
            string checkSql;
            if (DbQueryUtils.IsSqlServerDb(this.CheckContext.Context))
            {
                // SQL Server: joins sysindexes, sysindexkeys, sysobjects and syscolumns on object
                // id and index id, leaving out rows whose indid is 0 or 255, so each row is one
                // index column of the named table.
                checkSql = "/*dialect*/SELECT   a.name indexname, d .name columnname, a .indid" +
                        "\r\nFROM    sysindexes a JOIN sysindexkeys b ON a .id = b .id " +
                        " AND a .indid = b.indid" +
                        "\r\n        JOIN sysobjects c ON b .id = c .id" +
                        "\r\n        JOIN syscolumns d ON b .id = d .id " +
                        " AND b .colid = d .colid" +
                        "\r\nWHERE   a .indid NOT IN ( 0 , 255 )  " +
                        "\r\nAND c .name = @tablename";
            }
            else if (DbQueryUtils.IsOracleDb(this.CheckContext.Context))
            {
                // Oracle: the table name is compared with upper() of the parameter, so a
                // lower-case or mixed-case table name in the metadata still matches the data
                // dictionary.
                checkSql = "/*dialect*/SELECT user_ind_columns.index_name indexname,user_ind_columns.column_name columnname" +
                        "\r\nFROM user_ind_columns,user_indexes" +
                        "\r\nWHERE user_ind_columns.index_name = user_indexes.index_name" +
                        "\r\nAND user_ind_columns.table_name = upper(:tablename)";
            }
            else
            {
                // On any other database no query is run and no result is added.
                return;
            }
            foreach (FormMetadata metadata in this.CheckedObjects)
            {
                if (base.IsCancellationRequested())
                {
                    return;
                }
                // Only bill and basic-data forms are checked; other model types are passed over
                // silently.
                if (metadata.ModelTypeId == ModelType.ModelType_Bill || metadata.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    // An exception inside one form is logged and the loop moves on to the next
                    // form; results already added for that form are kept.
                    try
                    {
                        string currRsultFormid = metadata.BusinessInfo.GetForm().Id;
                        foreach (Entity entity in metadata.BusinessInfo.Entrys)
                        {
                            // VirtualBillEntity，SelfJoinEntity业务实体无表名，不检查
                            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entity.TableName) || entity.SchemaType != 0)
                            {
                                continue;
                            }
                            // The key stays empty for entities that are neither sub-entries,
                            // entries nor sub-heads, such as the header. For those the foreign-key
                            // test is skipped below, but the multi-language test still runs.
                            string foreignKey = "";
                            if (entity is SubEntryEntity)
                            {
                                // A sub-entry row points to its parent entry, so its key column is
                                // the parent entry's primary key field name.
                                foreignKey = ((Entity)(entity as SubEntryEntity).ParentEntity).EntryPkFieldName;
                            }
                            else if (entity is EntryEntity || entity is SubHeadEntity)
                            {
                                // Entry and sub-head rows point to the header, which is entity 0
                                // of the business info.
                                foreignKey = metadata.BusinessInfo.GetEntity(0).EntryPkFieldName;
                            }
                            
                            // 获取所有需要检测的分录表名字段名
                            var tbNameFks = new List<Tuple<string, string>>();
                            tbNameFks.Add(new Tuple<string, string>(entity.TableName, foreignKey));
                            // 如果实体启用分表技术，则增加检测所有分表的外键索引
                            if (entity is EntryEntity && entity.SplitTables != null && entity.SplitTables.Count > 0)
                            {
                                // Split tables share the entry's key. For example, table T_X with
                                // suffixes 01 and 02 adds (T_X_01, key) and (T_X_02, key).
                                tbNameFks.AddRange(entity.SplitTables
                                    .Select(a => new Tuple<string, string>(entity.TableName + "_" + a.Suffix, foreignKey)));
                            }

                            // 关联键未设置时则取消检测
                            foreach (Tuple<string, string> tbNameFk in tbNameFks)
                            {
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tbNameFk.Item2))
                                {
                                    continue;
                                }
                                // With a single column, the table only needs that column to appear
                                // in any of its indexes.
                                if (!this.CheckExistsIndex(checkSql, tbNameFk.Item1, tbNameFk.Item2))
                                {

                                    // The code AddForeignKeyIndex tells Repair to name the index
                                    // after the table and the column. RepairParameters carries
                                    // exactly two comma-separated parts.
                                    var checkResult = new BosCheckResult()
                                    {
                                        CheckObject = currRsultFormid,
                                        CheckSubItemCode = "AddForeignKeyIndex",
                                        SupportRepair = true,
                                        RepairParameters = string.Format("{0},{1}", tbNameFk.Item1, tbNameFk.Item2),
                                        CheckResultType = BosCheckInfo.BosCheckResultType.Question,
                                        CheckSubItemName = ResManager.LoadKDString("检测外键是否添加非聚集索引", "00215132030032342", SubSystemType.FORM),
                                        CheckResult = string.Format(ResManager.LoadKDString("实体{0}中的表[{1}]中的字段[{2}]未设置索引，建议添加非聚集索引。", "00215132030032490", SubSystemType.FORM), this.GetEntityDisplayName(entity), tbNameFk.Item1, tbNameFk.Item2)
                                    };
                                    this.AddCheckResult(checkResult);
                                }
                            }
                            // 检查多语言表是否存在外键+语言ID的组合索引
                            if (entity.Fields.Any(a => a is MultiLangTextField))
                            {
                                // The "_L" table is tested with the entity's own primary key field
                                // and FLOCALEID. Split tables get no language-table test.
                                if (!this.CheckExistsIndex(checkSql, entity.TableName + "_L", entity.EntryPkFieldName, "FLOCALEID"))
                                {
                                    // Three comma-separated parts here make Repair build a
                                    // two-column index named after the "_L" table.
                                    var checkResult = new BosCheckResult()
                                    {
                                        CheckObject = currRsultFormid,
                                        CheckSubItemCode = "AddCombinKeyIndex",
                                        SupportRepair = true,
                                        RepairParameters = string.Format("{0},{1},{2}", entity.TableName + "_L", entity.EntryPkFieldName, "FLocaleID"),
                                        CheckResultType = BosCheckInfo.BosCheckResultType.Question,
                                        CheckSubItemName = ResManager.LoadKDString("检测多语言表是否添加组合索引", "00215132030032344", SubSystemType.FORM),
                                        CheckResult = string.Format(ResManager.LoadKDString("实体{0}中的多语言表[{1}]中的字段[{2}]未设置索引，建议添加[{2}]和[FLOCALEID]的组合唯一索引。", "00215132030032626", SubSystemType.FORM), this.GetEntityDisplayName(entity), entity.TableName + "_L", entity.EntryPkFieldName)
                                    };
                                    this.AddCheckResult(checkResult);
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The exception is only logged; the form gets no result for the entities
                        // it did not reach.
                        this.AddLog(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Reads every index column of the table into one list, then returns true only if each
        /// requested field name is in that list.
        /// </summary>
        private bool CheckExistsIndex(string checkSql, string tableName, params string[] pkFieldNames)
        {
            // 查询表的索引
            List<string> indexFields = new List<string>();
            // The query is always sent with a parameter named @tablename, whatever the dialect.
            // Rows from all indexes are pooled together.
            using (IDataReader reader = DBUtils.ExecuteReader(this.CheckContext.Context, checkSql, new SqlParam("@tablename", KDDbType.String, tableName)))
            {
                while (reader.Read())
                {
                    indexFields.Add(reader.GetString(1));
                }
            }
            // 检查外键是否存在对应索引
            if (pkFieldNames.Any(a => !indexFields.Contains(a, System.StringComparer.OrdinalIgnoreCase)))
            {
                // Names are compared ignoring case, so FLOCALEID matches FLocaleID. Because the
                // list is pooled, each name only has to occur in some index, not necessarily in
                // the same one.
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// 自动修复
        /// </summary>
        public override void Repair()
        {
            // Base repair work runs before the selected results are turned into SQL.
            base.Repair();
            List<SqlObject> batchSQL = new List<SqlObject>();
            foreach (BosCheckResult checkResult in this.ToBeRepairedCheckResults)
            {
                // Two parts mean a foreign-key result; three mean a language-table result. Entries
                // with fewer than two parts are skipped.
                string[] values = checkResult.RepairParameters.Split(new char[] {','});
                if (values.Length >= 2)
                {
                    string tableName = values[0];
                    string pkFieldName1 = values[1];
                    // For a two-part entry this stays empty, and RepairIndex drops it, which gives
                    // a single-column index.
                    string pkFieldName2 = string.Empty;
                    if (values.Length > 2)
                    {
                        pkFieldName2 = values[2];
                    }
                    string indexName = "";
                    // Example: T_X_01 with FENTRYID gives T_X_01_FENTRYID, while a combined-key
                    // result is named after the table alone, such as T_X_L. Any other code leaves
                    // the name empty, so it becomes just IDX_.
                    if (checkResult.CheckSubItemCode == "AddForeignKeyIndex")
                    {
                        indexName = string.Format("{0}_{1}", tableName, pkFieldName1);
                    }
                    else if(checkResult.CheckSubItemCode == "AddCombinKeyIndex")
                    {
                        indexName = tableName;
                    }
                    // Only the last 26 characters are kept, so with the IDX_ prefix the name is at
                    // most 30 characters. A 30-character base loses its first 4 characters.
                    if (indexName.Length > 26)
                    {
                        indexName = indexName.Substring(indexName.Length - 26, 26);
                    }
                    indexName = "IDX_" + indexName;
                    this.RepairIndex(indexName, tableName, ref batchSQL, pkFieldName1, pkFieldName2);
                }
            }
            // Statements from all results run together in one batch after the loop.
            DBUtils.ExecuteBatch(this.CheckContext.Context, batchSQL);
        }

        private void RepairIndex(string indexName, string tableName,
            ref List<SqlObject> batchSQL, params string[] pkFieldNames)
        {
            // Blank names are removed, so ["FENTRYID", ""] becomes ["FENTRYID"]; if nothing is
            // left, no statement is added.
            pkFieldNames = pkFieldNames.Where(fieldName => !string.IsNullOrEmpty(fieldName.Trim())).ToArray();
            if (pkFieldNames.Length == 0)
            {
                return;
            }
            // The IF NOT EXISTS test on KSQL_INDEXES by index name means two results truncated to
            // the same name, or a repeated repair, create the index only once.
            string sql = string.Format("IF NOT EXISTS (SELECT 1 FROM KSQL_INDEXES WHERE KSQL_INDNAME = '{0}') CREATE INDEX {0} ON {1} ( {2} );", indexName, tableName, string.Join(",", pkFieldNames));
            batchSQL.Add(new SqlObject(sql, new List<SqlParam>()));
        }
    }
}
