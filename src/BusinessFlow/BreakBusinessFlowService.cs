/*
 * Breaks business-flow links between entries of a source bill and a target bill. BreakBusinessFlow
 * validates the request and loads both forms' metadata. For requests keyed by target entry only,
 * it first rebuilds the row list from the flow instance table. StartBreak then loads the writeback
 * snapshots of each target bill and removes the matched link rows from them. In one transaction it
 * saves those snapshots, deletes the target's _LK link records and flags the instance entries as
 * broken, then writes an operation log. History-table data for instances and snapshots is moved
 * back to the current tables before it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Transactions;
using Kingdee.BOS;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// Stateless service: every method builds its repositories, drivers and SQL per call, and the
    /// request's Rows list is the only data passed between steps.
    /// </summary>
    public class BreakBusinessFlowService
    {
        /// <summary>
        /// Reports failure through result and returns at the first failed check, so Message only
        /// ever holds one reason. When every check passes, result is left untouched.
        /// </summary>
        private void ValidateData(BreakFlowData data, BreakFlowResult result)
        {
            if (ObjectUtils.IsNullOrEmpty(data.SourceFormId)
                || ObjectUtils.IsNullOrEmpty(data.SourceEntityKey)
                || ObjectUtils.IsNullOrEmpty(data.TargetFormId)
                || ObjectUtils.IsNullOrEmpty(data.TargetEntityKey)
              || ListUtils.IsEmpty(data.Rows))
            {
                result.IsSuccess = false;
                result.Message = "参数值不能为空,请检查参数[SourceFormId,SourceEntityKey,TargetFormId,TargetEntityKey,Rows]";
                return;
            }
            // In BySIdTId mode the caller's rows are used as given, so both bill ids must already
            // be present; they feed the link delete and the snapshot keys.
            if (data.BreadRowType == BreakRowType.BySIdTId)
            {
                if (data.Rows.Any(p => p.TBillId == 0 || p.SBillId == 0))
                {
                    result.IsSuccess = false;
                    result.Message = "BreadRowType为BySIdTId类型，TBillId和SBillId必须赋值。";
                    return;
                }
            }
            // In ByTId mode only target ids are supplied; SId and SBillId are filled in later from
            // T_BF_INSTANCEENTRY, so only TId and TBillId are required here.
            if (data.BreadRowType == BreakRowType.ByTId)
            {
                if (data.Rows.Any(p => p.TId == 0 || p.TBillId == 0))
                {
                    result.IsSuccess = false;
                    result.Message = "BreadRowType为ByTId类型，TId和TBillId必须赋值。";
                    return;
                }
            }
        }
        /// <summary>
        /// Entry point. Order matters: validation, then metadata, then the instance history move,
        /// then the optional row rebuild, and finally StartBreak, which relies on fully populated
        /// rows.
        /// </summary>
        public BreakFlowResult BreakBusinessFlow(Context ctx, BreakFlowData data)
        {
            var result = new BreakFlowResult();
            ValidateData(data, result);
            if (!result.IsSuccess)
            {
                return result;
            }
            // The entities resolved from this metadata supply the table names that every later SQL
            // statement and snapshot key is built from.
            var sourceBillMeta = new MetaDataService().Load(ctx, data.SourceFormId, true) as FormMetadata;
            var sourceEntry = sourceBillMeta.BusinessInfo.GetEntity(data.SourceEntityKey);
            var targetBillMeta = new MetaDataService().Load(ctx, data.TargetFormId, true) as FormMetadata;
            var targetEntry = targetBillMeta.BusinessInfo.GetEntity(data.TargetEntityKey);
            var ids = data.Rows.Select(row => row.TId).ToList();
            var hisDataRepository = new BFHisDataRepository(ctx);
            // Instance rows for these target entries may sit in the history table; moving them
            // back lets the joins against T_BF_INSTANCEENTRY below find them.
            if (hisDataRepository.InstanceInHisTable(targetEntry.TableName, ids))
            {
                hisDataRepository.MoveInstToCurrTable(targetEntry.TableName, ids);
            }

            if (data.BreadRowType == BreakRowType.ByTId)
            {
                // Replaces data.Rows with one row per source-to-target link found, so one target
                // entry fed by two source entries becomes two rows.
                GetRelationRowsByTId(ctx, data, sourceEntry, sourceBillMeta, targetEntry);
            }
            return StartBreak(ctx, sourceBillMeta, targetBillMeta, data, result, sourceEntry, targetEntry);
        }
        /// <summary>
        /// Looks up, for each requested target entry id, every linked source entry id and its
        /// source bill id. It joins T_BF_INSTANCEENTRY to the source entry table on FSId, and then
        /// rewrites data.Rows in place.
        /// </summary>
        private void GetRelationRowsByTId(Context ctx, BreakFlowData data, Entity sourceEntry, FormMetadata sourceBillMeta, Entity targetEntry)
        {
            var ids = data.Rows.Select(row => row.TId).ToList();
            var hisDataRepository = new BFHisDataRepository(ctx);

            if (hisDataRepository.InstanceInHisTable(targetEntry.TableName, ids))
            {
                hisDataRepository.MoveInstToCurrTable(targetEntry.TableName, ids);
            }
            var strBuilder = new StringBuilder();
            var lstSqlParam = new List<SqlParam>();
            var fSTableNameParam = new SqlParam("@FSTableName", KDDbType.String, sourceEntry.TableName);
            var fTTableNameParam = new SqlParam("@FTTableName", KDDbType.String, targetEntry.TableName);
            lstSqlParam.Add(fSTableNameParam);
            lstSqlParam.Add(fTTableNameParam);
            // TEntry is the source entry table, so the extra column read is the source bill's
            // primary key, which becomes SBillId.
            strBuilder.AppendFormat(@"select TBIE.FSID,TBIE.FTID,TEntry.{0} from T_BF_INSTANCEENTRY TBIE", sourceBillMeta.BusinessInfo.GetForm().PkFieldName);

            // The id filter takes one of three forms: a single Int64 parameter for one row, an
            // inline IN list for up to 20 rows, and a table-valued parameter above that.
            if (data.Rows.Count == 1)
            {
                strBuilder.AppendFormat(@" INNER JOIN {0} TEntry on (TBIE.FSId=TEntry.{1}) where TBIE.FSTableName=@FSTableName AND TBIE.FTTableName=@FTTableName AND TBIE.FTId=@FTId", sourceEntry.TableName,
                    sourceEntry.EntryPkFieldName);
                lstSqlParam.Add(new SqlParam("@FTId", KDDbType.Int64, data.Rows.First().TId));
            }
            else
                if (data.Rows.Count <= 20)
            {
                // The ids are Int64 values joined with commas, e.g. TIds 7, 8 and 9 give
                // "in(7,8,9)".
                strBuilder.AppendFormat(@" INNER JOIN {0} TEntry on (TBIE.FSId=TEntry.{1}) where TBIE.FSTableName=@FSTableName  AND TBIE.FTTableName=@FTTableName AND  TBIE.FTId in({2})", sourceEntry.TableName,
                  sourceEntry.EntryPkFieldName, string.Join(",", data.Rows.Select(row => row.TId).ToList()));
            }
            else
            {
                // Duplicates are removed before they fill the udt_inttable parameter, and the
                // generated table expression is joined as t2 on its FID column.
                var lstReqId = data.Rows.Select(row => row.TId).Distinct().ToList();
                string sqlId = StringUtils.GetSqlWithCardinality(lstReqId.Count, "@FTId", 1, true);
                strBuilder.AppendFormat(@" INNER JOIN {0} t2 ON (t2.FID = TBIE.FTId)", sqlId);
                strBuilder.AppendFormat(@" INNER JOIN {0} TEntry on (TBIE.FSId=TEntry.{1})",
                    sourceEntry.TableName, sourceEntry.EntryPkFieldName);

                strBuilder.Append(@" where TBIE.FSTableName=@FSTableName AND TBIE.FTTableName=@FTTableName");
                lstSqlParam.Add(new SqlParam("@FTId", KDDbType.udt_inttable, lstReqId.ToArray()));
            }

            // Built before Rows is cleared, because the query does not return target bill ids.
            // ToDictionary throws if the same TId appears twice in the request.
            var dicBillIdToEId = data.Rows.ToDictionary(row => row.TId, row => row.TBillId);
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, strBuilder.ToString(), lstSqlParam))
            {
                // The reader is open and the map is built, so the request rows can be discarded. A
                // target id with no instance link simply produces no row, and an empty result
                // leaves Rows empty.
                data.Rows.Clear();
                while (dataReader.Read())
                {
                    var tId = Convert.ToInt64(dataReader["FTID"]);
                    var row = new BreakRow();
                    row.SId = Convert.ToInt64(dataReader["FSID"]);
                    row.SBillId = Convert.ToInt64(dataReader[sourceBillMeta.BusinessInfo.GetForm().PkFieldName]);
                    row.TId = tId;
                    // Every FTID returned was filtered from the requested ids, so this lookup
                    // finds a key.
                    row.TBillId = dicBillIdToEId[tId];
                    data.Rows.Add(row);

                }
            }
        }
        private void GetRelationRowsBySId(Context ctx, BreakFlowData data, Entity sourceEntry, FormMetadata targetBillMeta, Entity targetEntry)
        {
            var strBuilder = new StringBuilder();
            var lstSqlParam = new List<SqlParam>();
            var fSTableNameParam = new SqlParam("@FSTableName", KDDbType.String, sourceEntry.TableName);
            var fTTableNameParam = new SqlParam("@FTTableName", KDDbType.String, targetEntry.TableName);
            lstSqlParam.Add(fSTableNameParam);
            lstSqlParam.Add(fTTableNameParam);

            strBuilder.AppendFormat(@"select TBIE.FSID,TBIE.FTID,TEntry.{0} from T_BF_INSTANCEENTRY TBIE", targetBillMeta.BusinessInfo.GetForm().PkFieldName);

            if (data.Rows.Count == 1)
            {
                strBuilder.AppendFormat(@" INNER JOIN {0} TEntry on (TBIE.FTId=TEntry.{1}) where TBIE.FSTableName=@FSTableName AND TBIE.FTTableName=@FTTableName AND TBIE.FSId=@FSId", targetEntry.TableName,
                    targetEntry.EntryPkFieldName);
                lstSqlParam.Add(new SqlParam("@FSId", KDDbType.Int64, data.Rows.First().SId));
            }
            else
                if (data.Rows.Count <= 20)
            {
                strBuilder.AppendFormat(@" INNER JOIN {0} TEntry on (TBIE.FTId=TEntry.{1}) where TBIE.FSTableName=@FSTableName  AND TBIE.FTTableName=@FTTableName AND  TBIE.FSId in({2})", targetEntry.TableName,
                  targetEntry.EntryPkFieldName, string.Join(",", data.Rows.Select(row => row.SId).ToList()));
            }
            else
            {
                var lstReqId = data.Rows.Select(row => row.SId).Distinct().ToList();
                string sqlId = StringUtils.GetSqlWithCardinality(lstReqId.Count, "@FSId", 1, true);
                strBuilder.AppendFormat(@" INNER JOIN {0} t2 ON (t2.FID = TBIE.FSId)", sqlId);
                strBuilder.AppendFormat(@" INNER JOIN {0} TEntry on (TBIE.FTId=TEntry.{1})",
                    targetEntry.TableName, targetEntry.EntryPkFieldName);

                strBuilder.Append(@" where TBIE.FSTableName=@FSTableName AND TBIE.FTTableName=@FTTableName");
                lstSqlParam.Add(new SqlParam("@FSId", KDDbType.udt_inttable, lstReqId.ToArray()));
            }


            var dicBillIdToFId = data.Rows.ToDictionary(row => row.SId, row => row.SBillId);


            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, strBuilder.ToString(), lstSqlParam))
            {
                data.Rows.Clear();
                while (dataReader.Read())
                {
                    var sId = Convert.ToInt64(dataReader["FSID"]);
                    var row = new BreakRow();
                    row.SId = sId;
                    row.SBillId = dicBillIdToFId[sId];
                    row.TId = Convert.ToInt64(dataReader["FTID"]);
                    row.TBillId = Convert.ToInt64(dataReader[targetBillMeta.BusinessInfo.GetForm().PkFieldName]);
                    data.Rows.Add(row);

                }
            }
        }
        /// <summary>
        /// Removes matched link rows from each target bill's snapshot and collects two SQL
        /// statements plus a log entry per matched link. It applies them only when at least one
        /// link matched.
        /// </summary>
        private BreakFlowResult StartBreak(Context ctx, FormMetadata sourceBillMeta, FormMetadata targetBillMeta,
            BreakFlowData data, BreakFlowResult result, Entity sourceEntry, Entity targetEntry)
        {

            // 断开业务流程
            string deleteRelationSql = string.Format("DELETE FROM {0} WHERE FSBillId=@FSBillId AND FSId=@FSId AND FEntryId=@FTId"
                , targetEntry.TableName + "_LK");
            // Instance entries are flagged with FIsBreak=1 rather than deleted, while the target's
            // _LK link row is deleted outright.
            string updateInstEntrySql = string.Format(@"UPDATE T_BF_INSTANCEENTRY Set FIsBreak=1 where FSId=@FSId AND FSTableName=@FSTableName AND FTID=@FTId AND FTTableName=@FTTableName");
            var fSTableNameParam = new SqlParam("@FSTableName", KDDbType.String, sourceEntry.TableName);
            var fTTableNameParam = new SqlParam("@FTTableName", KDDbType.String, targetEntry.TableName);

            // Rows are grouped by target bill because snapshots are stored per target bill.
            var groupBillsSqlFrag = data.Rows.GroupBy(row => row.TBillId).ToDictionary(group => group.Key, group => group.ToList());

            IDbDriver driver = new OLEDbDriver(ctx);
            // The key maps back to the bill id. For example, TargetFormId "F", TargetEntityKey "E"
            // and bill 100 give the key "F,E_Link,100" mapped to 100.
            var snapKeys = groupBillsSqlFrag.Keys.ToDictionary(p => data.TargetFormId + "," + data.TargetEntityKey + "_Link," + p.ToString());
            var trackService = new BusinessFlowTrackerDbService<Id>(driver);
            var hisDataRepository = new BFHisDataRepository(ctx);
            // Snapshots in the history table are moved to the current table first, so ReadSnapshot
            // can find them.
            bool isSnapInHis = hisDataRepository.SnapInHisTable(snapKeys.Keys);
            if (isSnapInHis)
            {
                hisDataRepository.MoveSnapToCurrTable(snapKeys.Keys);
            }
            var originalSheets = trackService.ReadSnapshot(ctx, snapKeys.Keys);

            var sheets = originalSheets.ToList();
            // No snapshot for any requested bill means nothing can be matched, so the method
            // returns before any SQL is built.
            if (sheets.Count == 0)
            {
                result.IsSuccess = false;
                result.Message = "没有反写快照，可能传入数据不正确。";
                return result;
            }
            List<LogObject> lstLogObject = new List<LogObject>();
            var batchSql = new List<SqlObject>();
            foreach (var sheet in sheets)
            {
                if (snapKeys.ContainsKey(sheet.Id))
                {
                    var breakRows = groupBillsSqlFrag[snapKeys[sheet.Id]];
                    // Iterates over a separate list, so removing from sheet.Rows inside the loop
                    // does not disturb the enumeration.
                    var dataRows = sheet.Rows.ToList();
                    foreach (var row in dataRows)
                    {
                        foreach (var breakRow in breakRows)
                        {
                            // A snapshot row matches only when both its source entry id and its
                            // own target entry id equal the break row's SId and TId.
                            if (row.SId.EId.Equals(breakRow.SId))
                            {
                                if (row.Id.EId.Equals(breakRow.TId))
                                {
                                    BuilderSqlParam(ctx, sourceBillMeta, targetBillMeta, deleteRelationSql, updateInstEntrySql,
                                        fSTableNameParam, fTTableNameParam, batchSql, breakRow, lstLogObject);
                                    // After a match, the inner loop stops, so each snapshot row
                                    // produces at most one pair of statements.
                                    sheet.Rows.Remove(row);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (batchSql.Count > 0)
            {
                // Saving the snapshot and running the batch share one transaction scope; Complete
                // is reached only if both calls return without throwing.
                using (var ts = new KDTransactionScope(TransactionScopeOption.Required))
                {
                    trackService.SaveSnapshot(originalSheets, DateTime.Now);

                    DBUtils.ExecuteBatch(ctx, batchSql);
                    ts.Complete();
                }
                result.IsSuccess = true;
                // Each broken link adds exactly two statements (delete and update), so halving the
                // count gives the number of links. For example, 6 statements are reported as 3.
                result.Message = string.Format(
                    ResManager.LoadKDString("成功阻断{0}=>{1}分录关联关系{2}条。", "00222901030038626",
                        SubSystemType.BOS, new object[] { }), sourceBillMeta.BusinessInfo.GetForm().Name, targetBillMeta.BusinessInfo.GetForm().Name, batchSql.Count / 2);
                WriteLog(ctx, sourceBillMeta, result, lstLogObject);
                return result;
            }
            else
            {
                // Snapshots existed but none of their rows matched the requested SId/TId pairs, so
                // nothing was saved or executed.
                result.IsSuccess = false;
                result.Message = ResManager.LoadKDString("在流程实例明细表中没有找到可以阻断的明细数据。", "00222901030038627",
                        SubSystemType.BOS, new object[] { });
                return result;
            }
        }
        /// <summary>
        /// Appends one summary entry carrying the result message and an empty pkValue after the
        /// per-link entries, then writes all entries in one batch call.
        /// </summary>
        private void WriteLog(Context ctx, FormMetadata sourceBillMeta, BreakFlowResult result, List<LogObject> lstLogObject)
        {
            var logService = ServiceHelper.GetService<ILogService>();
            var logObject = new LogObject
            {
                pkValue = string.Empty,
                Description = result.Message,
                OperateName = ResManager.LoadKDString("中断业务流程关系", "00222901030038628",
                        SubSystemType.BOS, new object[] { }),
                ObjectTypeId = sourceBillMeta.BusinessInfo.GetForm().Id,
                SubSystemId = sourceBillMeta.BusinessInfo.GetForm().SubsysId,
                Environment = OperatingEnvironment.Web,
                BizOrgId = ctx.CurrentOrganizationInfo.ID,
                EncodeId = string.Empty,
            };
            lstLogObject.Add(logObject);
            logService.BatchWriteLog(ctx, lstLogObject);
        }
        /// <summary>
        /// Adds the delete statement and then the update statement for one link to batchSql, in
        /// that order. This pairing is what the count division in StartBreak relies on.
        /// </summary>
        private void BuilderSqlParam(Context ctx, FormMetadata sourceBillMeta, FormMetadata targetBillMeta, string deleteRelationSql, string updateInstEntrySql,
            SqlParam sSTableNameParam, SqlParam sTTableNameParam, List<SqlObject> batchSql, BreakRow breakRow, List<LogObject> lstLogObject)
        {
            var param = new List<SqlParam>();
            var fSBillIdParam = new SqlParam("@FSBillId", KDDbType.Int64, breakRow.SBillId);
            param.Add(fSBillIdParam);
            var fSIdParam = new SqlParam("@FSId", KDDbType.Int64, breakRow.SId);
            param.Add(fSIdParam);
            var fTIdParam = new SqlParam("@FTId", KDDbType.Int64, breakRow.TId);
            param.Add(fTIdParam);

            // The link row is identified by source bill, source entry and FEntryId, which is
            // matched against the target entry id.
            var deleteRelationSqlObject = new SqlObject(deleteRelationSql, param);

            batchSql.Add(deleteRelationSqlObject);
            // The update reuses the same @FSId and @FTId parameter objects as the delete, adding
            // the two table-name parameters.
            var updateParam = new List<SqlParam>();
            updateParam.Add(fSIdParam);
            updateParam.Add(sSTableNameParam);
            updateParam.Add(fTIdParam);
            updateParam.Add(sTTableNameParam);
            var updateInstEntrySqlObject = new SqlObject(updateInstEntrySql, updateParam);

            batchSql.Add(updateInstEntrySqlObject);

            // 记录日志
            var logObject = new LogObject
            {
                pkValue = breakRow.SBillId.ToString(),
                Description = string.Format("{0}:{1}=>{2}:{3}",
                    breakRow.SBillId, breakRow.SId, breakRow.TBillId, breakRow.TId),
                OperateName = ResManager.LoadKDString("中断业务流程关系", "00222901030038628",
                        SubSystemType.BOS, new object[] { }),
                ObjectTypeId = sourceBillMeta.BusinessInfo.GetForm().Id,
                SubSystemId = sourceBillMeta.BusinessInfo.GetForm().SubsysId,
                Environment = OperatingEnvironment.Web,
                BizOrgId = ctx.CurrentOrganizationInfo.ID,
                EncodeId = string.Empty,
            };
            // Each link gets its own log entry keyed by the source bill id. Its description reads
            // SBillId:SId=>TBillId:TId, for example "1001:5=>2002:7".
            lstLogObject.Add(logObject);
        }

    }
}
