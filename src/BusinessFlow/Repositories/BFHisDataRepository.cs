/*
 * Moves business-flow trace data through four storage stages and reads it back across all of them.
 * Instance rows (master, entry and amount) and snapshots go from current tables to history tables
 * after _monthToHis months, and from history to backup after _monthToBK months. Backup instances
 * are then serialized, compressed and stored as archive files, with one log row per target row,
 * after _monthToFile months. Trace-node queries, push checks and instance reads combine the
 * current, history and backup tables with archive files unpacked into session temp tables. One
 * instance shares Context, the server time captured at construction, the month limits refreshed by
 * ReadBackUpMonths, and a field-key-to-letter map used to encode amount fields in history and
 * decode them on the way back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using System.Xml;
using System.IO;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.BusinessEntity;

namespace Kingdee.BOS.App.Core.BusinessFlow.Repositories
{
    /// <summary>
    /// 关联关系Repository,负责流程追溯的操作
    /// </summary>
    internal class BFHisDataRepository
    {
        #region 备份与读取表名

        /// <summary>
        /// Archive file table: each row holds one compressed, serialized window of backup instance
        /// data under its FFileId. CompressBFData writes these rows, and MoveArchiveFileToBack
        /// deletes them after copying their content back into the backup tables.
        /// </summary>
        private const string _archiveFileTable = "t_BF_ArchiveFiles";
        /// <summary>
        /// Archive log table: one row per archived target table id and target row id, pointing at
        /// the FFileId that holds it. ReadArchiveFiles uses this table to find which files contain
        /// data for given rows, and InstanceInHisTable treats a hit here as history data.
        /// </summary>
        private const string _archiveLogTable = "t_BF_InstArchiveLog";

        #endregion

        #region 产生临时表的结构字符串

        /// <summary>
        /// 主表临时表
        /// </summary>
        private const string _masterIdFields = @"
(
    FID INT, 
    FINSTANCEID VARCHAR(36)
)
";

        /// <summary>
        /// 全部全部字段，使用T_BF_InstanceHis，T_BF_Instance 产生临时表
        /// </summary>
        private const string _instAllFields = @"
(
    FInstanceId      VARCHAR(36),
    FFlowId          VARCHAR(36),
    FSourceId        VARCHAR(36),
    FMasterId        VARCHAR(36),
    FStatus          CHAR(1),
    FFirstFormId     VARCHAR(36),
    FFirstBillId     bigint,
    FFirstBillNo     Varchar(80),
    FStartTime       DATETIME
)
";

        /// <summary>
        /// 备份的全部字段
        /// </summary>
        private const string _instBackUpFields = @"
(
    FInstanceId      VARCHAR(36),
    FFlowId          VARCHAR(36),
    FSourceId        VARCHAR(36),
    FMasterId        VARCHAR(36),
    FStatus          CHAR(1),
    FStartTime       DATETIME
)
";

        /// <summary>
        /// 全部表体字段，使用T_BF_InstanceEntry, _instEntryBackUpFields和T_BF_InstanceEntryHis产生临时表
        /// </summary>
        private const string _instEntryAllFields = @"
(
    FRouteId         VARCHAR(36),
    FInstanceId      VARCHAR(36),
    FLineId          int,
    FSTableName      VARCHAR(36),
    FSId             bigint,
    FTTableName      VARCHAR(36),
    FTId             bigint,
    FFirstNode       CHAR(1),
    FCreateTime      DATETIME,
    FIsBreak         int   default 0 not null
)
";

        /// <summary>
        /// 备份的表体字段
        /// </summary>
        private const string _instEntryBackUpFields = @"
(
    FRouteId         VARCHAR(36),
    FInstanceId      VARCHAR(36),
    FLineId          int,
    FSTableId        int,
    FSId             bigint,
    FTTableId        int,
    FTId             bigint,
    FFirstNode       CHAR(1),
    FCreateTime      DATETIME,
    FIsBreak         int   default 0 not null
)
";

        /// <summary>
        /// 全部关联关系，使用T_BF_InstanceAmount，使用批量操作字段和T_BF_InstanceAmountHis产生临时表
        /// </summary>
        private const string _instAmountAllFields = @"
(
    FDetailId        VARCHAR(36),
    FRouteId         VARCHAR(36),
    FSourceField     VARCHAR(30),
    FTargetField     VARCHAR(30),
    FAmount          DECIMAL(23,10),
    FCreateTime      DATETIME
)
";

        /// <summary>
        /// 备份的关联关系
        /// </summary>
        private const string _instAmountBackUpFields = @"
(
    FDetailId        VARCHAR(36),
    FRouteId         VARCHAR(36),
    FSourceField     VARCHAR(30),
    FTargetField     VARCHAR(30),
    FAmount          DECIMAL(23,10),
    FCreateTime      DATETIME
)
";

        #endregion


        /// <summary>
        /// 当前环境对象
        /// </summary>
        private Kingdee.BOS.Context Context;

        #region 备份时的成员变量

        /// <summary>
        /// 当前系统时间
        /// </summary>
        private DateTime _currSystemTime = DateTime.Now;

        /// <summary>
        /// 是否备份
        /// </summary>
        private bool _isBackUp = true;

        /// <summary>
        /// 保留短期数据月数
        /// </summary>
        private int _monthToHis = 2;
        /// <summary>
        /// 保留最近索引数据月数
        /// </summary>
        private int _monthToBK = 6;
        /// <summary>
        /// 保留最近文件数月数 
        /// </summary>
        private int _monthToFile = 6;

        /// <summary>
        /// 单据的字段标识与字母
        /// </summary>
        private Dictionary<string, string> _dctFieldKeyToLetter;

        #endregion

        #region 流程追踪节点

        /// <summary>
        /// 按表定义获取向上或向下追踪到的单据节点
        /// </summary>
        /// <param name="trackNodes">表定义及其分录Id</param>
        /// <param name="isTrackDown">是否向下追踪</param>
        /// <returns>表编码与分录Id</returns>
        public Dictionary<string, List<long>> GetTrackNodes(Dictionary<TableDefine, List<long>> trackNodes, bool isTrackDown)
        {
            // Results are keyed by table number. Ids found in different sources, or through
            // different input table definitions that lead to the same table, end up in one list.
            // Each input table definition is processed inside its own SessionScope.
            Dictionary<string, List<long>> numberIds = new Dictionary<string, List<long>>();
            foreach (KeyValuePair<TableDefine, List<long>> kv in trackNodes)
            {
                TableDefine tbDefine = kv.Key;
                List<long> lstId = kv.Value;
                using (new SessionScope())
                {
                    // Up to four sources are returned. The current entry table is always included.
                    // When tbDefine.Seq is not 0, the history and backup entry tables follow, plus
                    // a temp table of unpacked entries if archive files cover lstId.
                    List<Tuple<string, bool>> instEntrys = this.GetSTableTuple(lstId, tbDefine);
                    if (isTrackDown)
                    {
                        this.GetTrackDownNods(instEntrys, tbDefine, lstId, ref numberIds);
                    }
                    else
                    {
                        this.GetTrackUpNodes(instEntrys, tbDefine, lstId, ref numberIds);
                    }
                    // A fourth element exists only when archived entries were unpacked into a
                    // session temp table. That table is dropped here once the trace query has read
                    // it, before the session scope closes.
                    if (instEntrys.Count == 4)
                    {
                        DBUtils.DropSessionTemplateTable(this.Context, instEntrys[3].Item1);
                    }
                }
            }
            return numberIds;
        }

        /// <summary>
        /// 向下追踪：按源单分录获取目标单表编码与分录Id
        /// </summary>
        private void GetTrackDownNods(List<Tuple<string, bool>> instEntrys, TableDefine tbDefine, List<long> lstId, ref Dictionary<string, List<long>> numberIds)
        {
            // Runs one query per source table and appends every target table number and target id
            // it finds to numberIds. Nothing here removes duplicates, so an id reached through two
            // sources is added twice.
            foreach (Tuple<string, bool> instEntry in instEntrys)
            {
                StringBuilder sbSql = new StringBuilder();
                List<SqlParam> sqlParams = new List<SqlParam>();
                // These defaults suit the current entry table, which stores source and target
                // tables as text table numbers and is filtered by a named parameter.
                string tbNumberField = "t0.FTTableName";
                string whereSql = "Where t0.FSTableName = @FSTableName ";
                string joinSql = string.Empty;
                // History-style sources (Item2 true) store integer table sequence numbers. The
                // filter compares FSTableId with tbDefine.Seq, and the target table number is
                // looked up in t_BF_TableDefine. The FSeq <> 0 condition stops a stored id of 0
                // from joining a definition that has no sequence, which leaves the number null.
                if (instEntry.Item2)
                {
                    tbNumberField = "t1.FTableNumber";
                    whereSql = string.Format("Where t0.FSTableId = {0} ", tbDefine.Seq);
                    joinSql = string.Format("Left join {0} t1 ON (t0.FTTableId = t1.FSeq AND t1.FSeq <> 0) ", "t_BF_TableDefine");
                }
                else
                {
                    sqlParams.Add(new SqlParam("@FSTableName", KDDbType.AnsiString, tbDefine.TableNumber));
                }
                // The id filter comes back in one of two forms. When Item2 holds a parameter,
                // Item1 is a row source that is joined as tbPk on FID. When Item2 is null, Item1
                // is an inline condition that is appended to the WHERE clause instead.
                Tuple<string, SqlParam> pkFilter = QueryUtil.GetFilterByPkName("t0.FSID", lstId, true);
                sbSql.AppendFormat("SELECT {0} as FTTbNumber, t0.FTID ", tbNumberField);
                if (pkFilter.Item2 != null)
                {
                    sbSql.AppendFormat("FROM {0} tbPk inner join {1} t0 on tbPk.FID= t0.FSID ", pkFilter.Item1, instEntry.Item1);
                    sqlParams.Add(pkFilter.Item2);
                }
                else
                {
                    sbSql.AppendFormat("FROM {0} t0 ", instEntry.Item1);
                    whereSql = string.Format("{0} AND {1} ", whereSql, pkFilter.Item1);
                }
                // For the current-table source, joinSql is empty and only the WHERE clause follows
                // the FROM part.
                sbSql.AppendLine(joinSql);
                sbSql.AppendLine(whereSql);
                // A target id with no matching table definition yields a null FTTbNumber, which
                // Convert.ToString turns into an empty-string key.
                using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sbSql.ToString(), sqlParams))
                {
                    while (reader.Read())
                    {
                        string tbNumber = Convert.ToString(reader["FTTbNumber"]);
                        long id = Convert.ToInt64(reader["FTID"]);
                        ObjectUtils.AddT2<string, long>(numberIds, tbNumber, id);
                    }
                }
            }
        }

        /// <summary>
        /// 向上追踪：按目标单分录获取源单表编码与分录Id
        /// </summary>
        private void GetTrackUpNodes(List<Tuple<string, bool>> instEntrys, TableDefine tbDefine, List<long> lstId, ref Dictionary<string, List<long>> numberIds)
        {
            // Mirror of GetTrackDownNods. It matches entries whose target table and FTId are the
            // given rows, and collects their source table number and FSID under that number.
            foreach (Tuple<string, bool> instEntry in instEntrys)
            {
                StringBuilder sbSql = new StringBuilder();
                List<SqlParam> sqlParams = new List<SqlParam>();
                string tbNumberField = "t0.FSTableName";
                string whereSql = "Where t0.FTTableName = @FTTableName ";
                string joinSql = string.Empty;
                // History-style sources compare FTTableId with tbDefine.Seq and resolve the source
                // table number through t_BF_TableDefine, again excluding a zero sequence from the
                // join.
                if (instEntry.Item2)
                {
                    tbNumberField = "t1.FTableNumber";
                    whereSql = string.Format("Where t0.FTTableId = {0} ", tbDefine.Seq);
                    joinSql = string.Format("Left join {0} t1 ON (t0.FSTableId = t1.FSeq AND t1.FSeq <> 0)", "t_BF_TableDefine");
                }
                else
                {
                    sqlParams.Add(new SqlParam("@FTTableName", KDDbType.AnsiString, tbDefine.TableNumber));
                }
                // The same two-form id filter as in the downward query, applied to t0.FTID instead
                // of t0.FSID.
                Tuple<string, SqlParam> pkFilter = QueryUtil.GetFilterByPkName("t0.FTID", lstId, true);
                sbSql.AppendFormat("SELECT {0} as FSTbNumber, t0.FSID ", tbNumberField);
                if (pkFilter.Item2 != null)
                {
                    sbSql.AppendFormat("FROM {0} tbPk inner join {1} t0 on tbPk.FID= t0.FTID ", pkFilter.Item1, instEntry.Item1);
                    sqlParams.Add(pkFilter.Item2);
                }
                else
                {
                    sbSql.AppendFormat("FROM {0} t0 ", instEntry.Item1);
                    whereSql = string.Format("{0} AND {1} ", whereSql, pkFilter.Item1);
                }
                sbSql.AppendLine(joinSql);
                sbSql.AppendLine(whereSql);
                using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sbSql.ToString(), sqlParams))
                {
                    while (reader.Read())
                    {
                        string tbNumber = Convert.ToString(reader["FSTbNumber"]);
                        long id = Convert.ToInt64(reader["FSID"]);
                        ObjectUtils.AddT2<string, long>(numberIds, tbNumber, id);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Captures the server time once. Every cutoff and every FBackUpTime or FModifyTime stamp
        /// written by this instance uses that value, so one instance that runs for a long time
        /// stamps all of its batches with the same time.
        /// </summary>
        public BFHisDataRepository(Kingdee.BOS.Context ctx)
        {
            Context = ctx;
            TimeService _timeService = new TimeService();
            // 当前服务器时间
            _currSystemTime = _timeService.GetSystemDateTime(Context);
            // 单据字段标识与字母的映射
            _dctFieldKeyToLetter = new Dictionary<string, string>();
            // Six field keys are stored as single letters in history amount rows by
            // MoveAmountToHis. CopyInstancesToTmpTable and the restore into T_BF_InstanceAmount
            // turn them back into keys; for example FQty is stored as B. Adding a pair here
            // changes both directions, and Dictionary.Add throws on a duplicate key.
            _dctFieldKeyToLetter.Add("FBaseUnitQty", "A");
            _dctFieldKeyToLetter.Add("FQty", "B");
            _dctFieldKeyToLetter.Add("FAmount", "C");
            _dctFieldKeyToLetter.Add("FBasicUnitQty", "D");
            _dctFieldKeyToLetter.Add("FBaseQty", "E");
            _dctFieldKeyToLetter.Add("FBaseMustQty", "F");
        }

        /// <summary>
        /// 备份流程追溯数据
        /// </summary>
        public void BackUpBFDatas()
        {
            // 检查是否已完成归档文件向备份表的转移，未完成则先转移
            bool _isWriteBackBack = this.IsNeedMoveFileToBack();
            // Until the IsFinishMoveFileToBack flag row exists, each call only moves archive files
            // back into the backup tables and then returns. Snapshot and instance backup therefore
            // start only on a later call, after that migration has finished.
            if (_isWriteBackBack)
            {
                this.MoveFileToBack();
                return;
            }

            // 备份或压缩前，读取系统参数的备份时间
            this.ReadBackUpMonths();

            // 备份快照
            this.BackUpSnaps();
            // 快照压缩
            this.CompressSnaps();

            // Snapshot backup and compression above run in every call that gets this far. The
            // instance stages below run only while _isBackUp is set.
            if (!_isBackUp)
                return;

            // 更新表定义序号
            BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
            // Runs before CompressBFData and BackUpInstances, whose SQL translates between table
            // numbers and t_BF_TableDefine.FSeq. Archiving from backup then runs before the
            // history-to-backup and current-to-history moves, so the oldest stage is drained
            // first. Rows stamped by a later move in this run are not picked up again.
            _reader.UpdateTableSeq();
            // 备份压缩
            this.CompressBFData();

            // 流程追溯流程实例
            this.BackUpInstances();
        }

        /// <summary>
        /// 回写快照压缩与备份
        /// </summary>
        public void BackUpWriteBackSnap()
        {
            // 备份或压缩前，读取系统参数的备份时间
            this.ReadBackUpMonths();
            // 备份快照
            this.BackUpSnaps();
            // 快照压缩
            this.CompressSnaps();
        }

        /// <summary>
        /// 备份流程追溯实例
        /// </summary>
        public void BackUpBFInstance()
        {
            // 备份或压缩前，读取系统参数的备份时间
            this.ReadBackUpMonths();

            // Runs the same instance sequence as the tail of BackUpBFDatas. It skips the
            // archive-file migration check and does not touch snapshots.
            if (_isBackUp)
            {
                // 流程追溯流程实例
                BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
                _reader.UpdateTableSeq();
                this.CompressBFData();
                this.BackUpInstances();
            }
        }

        #region 流程实例索引备份与文件删除

        /// <summary>
        /// 检查是否需要把实例归档文件移回备份表
        /// </summary>
        /// <returns>是否需要移动</returns>
        private bool IsNeedMoveFileToBack()
        {
            // 系统状态表增加是否已经移动实例文件
            string sqlString = @"select top 1 1 from T_BAS_SYSPARAMETER where fid='IsFinishMoveFileToBack'";
            // ExecuteScalar returns the supplied default 0 when the parameter row is absent. The
            // method therefore reports true until MoveFileToBack inserts the flag row.
            int count = DBUtils.ExecuteScalar<int>(Context, sqlString, 0);
            return count != 1;
        }

        /// <summary>
        /// 把归档文件分批移回实例备份表，全部移动完成后在系统参数表中记录完成标志
        /// </summary>
        private void MoveFileToBack()
        {
            // hisIds is reused across rounds and cleared after each full round, so each call to
            // MoveArchiveFileToBack sees only the current round's ids.
            HashSet<long> hisIds = new HashSet<long>();
            // Each round takes up to 50 archive files, and the loop allows 1000 rounds, so one
            // call moves at most 50000 files. For example, 120 files give rounds of 50, 50 and 20.
            // The third round is short, so the flag is written and the method returns.
            int count = 50;

            for (int i = 1000; i > 0; i--)
            {
                // No ORDER BY is needed here. MoveArchiveFileToBack deletes the files it has
                // moved, so each round's TOP query sees only files that have not been moved yet.
                string sql = $"select top {count} FFileId from {_archiveFileTable}";

                using (IDataReader reader = DBUtils.ExecuteReader(Context, sql))
                {
                    while (reader.Read())
                    {
                        hisIds.Add(ObjectUtils.Object2Int64(reader["FFileId"], 0L));
                    }
                }

                if (hisIds.Count > 0)
                {
                    // Passing the file ids directly skips the lookup through the archive log
                    // inside MoveArchiveFileToBack.
                    MoveArchiveFileToBack(string.Empty, null, hisIds);
                }

                // A short round, including an empty one, means the archive file table is drained,
                // so the completion flag row is inserted. If all 1000 rounds are full, the flag is
                // not written and the next BackUpBFDatas call continues the migration.
                if (hisIds.Count < count)
                {
                    sql = $"insert into T_BAS_SYSPARAMETER(FID) values('IsFinishMoveFileToBack')";
                    DBUtils.Execute(Context, sql);
                    return;
                }
                else
                {
                    hisIds.Clear();
                }
            }
        }

        /// <summary>
        /// 把归档文件移动到当前表，只处理实例类及其效率数据
        /// </summary>
        /// <param name="tableName">表编码</param>
        /// <param name="entityIds">表ID</param>
        public void MoveInstToCurrTable(string tableName, IEnumerable<long> entityIds)
        {
            // Statements from both the history source and the backup source are collected here.
            // They run together in one transaction at the end.
            List<SqlObject> sqlObjs = new List<SqlObject>();
            using (new SessionScope())
            {
                // *把归档实例文件，移动到实例文件备份表*
                this.MoveArchiveFileToBack(tableName, entityIds);

                // 2.把归档文件反向拉取到当前表的SQL包的创建，实例主表、实例在备份中必然存在，
                // 仅处理实例及明细数据，不处理规则等数据，这些数据会在外部统一处理。
                string tmpTableMasterIds = this.ReadMasterIdsMoveToCurr(tableName, entityIds);

                // 历史表与备份表中的实例数据都要移回当前表
                List<Tuple<string, string, string>> hisInsts = new List<Tuple<string, string, string>>();
                // Archived data for these rows was moved into the backup tables first. Restoring
                // from history and backup therefore also covers rows that had reached archive
                // files.
                hisInsts.Add(new Tuple<string, string, string>("t_BF_InstanceHis", "t_BF_InstanceEntryHis", "t_BF_InstanceAmountHis"));
                hisInsts.Add(new Tuple<string, string, string>("t_BF_InstBackUp", "t_BF_InstEntryBackUp", "t_BF_InstAmountBackUp"));
                // Masters are selected once into tmpTableMasterIds. Each source appends its own
                // insert and delete statements, which all use that same list.
                foreach (var hisInst in hisInsts)
                {
                    MoveInstToCurrTable(tmpTableMasterIds, hisInst.Item1, hisInst.Item2, hisInst.Item3, ref sqlObjs);
                }

                using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    DBUtils.ExecuteBatch(Context, sqlObjs);
                    scope.Complete();
                }

                // The master-id temp table belongs to the session scope and is dropped only after
                // the batch has committed.
                DBUtils.DropSessionTemplateTable(Context, tmpTableMasterIds);
            }
        }

        /// <summary>
        /// 把归档文件移动到当前表，只处理实例快照类及其效率数据
        /// </summary>
        /// <param name="cids">快照ID</param>
        public void MoveSnapToCurrTable(IEnumerable<string> cids)
        {
            string sqlCardChoose = string.Empty;
            // Duplicates are removed before the count decides between a single-value condition and
            // a table-valued parameter. An empty set returns without touching any table.
            string[] cidArray = cids.Distinct().ToArray();
            if (cidArray.Length == 0) return;
            // One id uses a plain equality with an AnsiString parameter. More ids use an IN list
            // built by GetSqlWithCardinality under the same @FCID name. GetParam picks the
            // parameter form that matches whichever condition was built.
            if (cidArray.Length == 1)
            {
                sqlCardChoose = " FCId = @FCID ";
            }
            else
            {
                var sqlCardWithC = StringUtils.GetSqlWithCardinality(cids.Distinct().Count(), "@FCID", 2);
                sqlCardChoose = " FCId IN  " + sqlCardWithC;
            }

            // 1.解压历史表与备份表中的快照
            this.DecompressSnaps(cidArray);

            // 2.把历史与备份快照及其行、规则、规则值移回当前表的SQL包
            List<SqlObject> sqlObjs = new List<SqlObject>();
            // DecompressSnaps ran first because the inserts below copy only FXMLBody. A compressed
            // snapshot keeps its content in FXMLZip with FXMLBody cleared, so without
            // decompression it would be restored empty. History snapshots are listed before backup
            // ones.
            var tbNames = new List<Tuple<string, string, string, string>>();

            // 历史快照
            Tuple<string, string, string, string> hisSnap = new Tuple<string, string, string, string>("t_BF_InstanceSnapHis", "t_BF_SnapHis_Row", "t_BF_SnapHis_Rule", "t_BF_SnapHis_RValue");
            // 备份快照
            Tuple<string, string, string, string> bUp = new Tuple<string, string, string, string>("t_BF_SnapBackUp", "t_BF_SnapBU_Row", "t_BF_SnapBU_Rule", "t_BF_SnapBU_RValue");
            tbNames.Add(hisSnap);
            tbNames.Add(bUp);

            // For each source the statement order matters. The snapshot is copied and then
            // deleted. Rule values and rules are copied and deleted through joins to the row
            // table. Rows are deleted last, because the earlier rule-value and rule deletes find
            // their targets through rows filtered by FCId.
            foreach (Tuple<string, string, string, string> tbName in tbNames)
            {
                // sqlobj1.快照数据插入实例快照
                StringBuilder sb = new StringBuilder();
                // FModifyTime is reset to the captured server time. A restored snapshot therefore
                // waits another _monthToHis months before MoveSnapToHis or MoveSnapToHis2 picks it
                // up again.
                sb.AppendLine($"INSERT INTO t_BF_InstanceSnap(FCID, FXMLBody, FCreateTime, FModifyTime,FFVersion) ");
                sb.AppendLine("SELECT FCID, FXMLBody, FCreateTime, @CurrentTime AS FModifyTime ,FFVersion");
                sb.AppendFormat("  FROM {0} ", tbName.Item1).AppendLine();
                sb.AppendFormat(" WHERE {0} ", sqlCardChoose).AppendLine();
                List<SqlParam> sqlParams = new List<SqlParam>();
                sqlParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));

                if (cidArray.Length == 1)
                {
                    sqlParams.Add(new SqlParam("@FCID", KDDbType.AnsiString, cidArray[0]));
                }
                else
                {
                    sqlParams.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, cidArray));
                }
                sqlObjs.Add(new SqlObject(sb.ToString(), sqlParams));

                // sqlobj2.删除归档库快照
                string sqlDelBck = $"DELETE FROM {tbName.Item1} WHERE {sqlCardChoose} ";
                if (cidArray.Length == 1)
                {
                    sqlObjs.Add(new SqlObject(sqlDelBck, new SqlParam("@FCID", KDDbType.AnsiString, cidArray[0])));
                }
                else
                {
                    sqlObjs.Add(new SqlObject(sqlDelBck, new SqlParam("@FCID", KDDbType.udt_varchartable, cidArray)));
                }

                // sqlobj3.规则值插入当前规则值表
                StringBuilder sbsnap_r = new StringBuilder();
                // Rule values are selected by joining their rule on FRulePKId and that rule's row
                // on FRowId. The FCId condition therefore selects them through the snapshot rows.
                sbsnap_r.AppendLine($"INSERT INTO t_BF_Snap_RValue(FSRsId,FRulePKId, FRValue,FSTableName,FSId) ");
                sbsnap_r.AppendLine("SELECT a.FSRsId,a.FRulePKId,a.FRValue,a.FSTableName,a.FSId");
                sbsnap_r.AppendFormat($@"FROM  {tbName.Item4} a  INNER JOIN  {tbName.Item3} b ON  a.FRulePKId=b.FRulePKId  INNER JOIN  {tbName.Item2} c  ON  c.FRowId=b.FRowId
                                            ");
                sbsnap_r.AppendFormat("WHERE {0}  ", sqlCardChoose).AppendLine();
                List<SqlParam> lstParams_r = new List<SqlParam>();
                lstParams_r.Add(GetParam(cidArray));
                sqlObjs.Add(new SqlObject(sbsnap_r.ToString(), lstParams_r));

                // sqlobj4.删除归档库（历史库）快照规则值
                string sqlDelBck_isnap = $@"DELETE  FROM {tbName.Item4} where FRulePKId in  (SELECT b.FRulePKId FROM  {tbName.Item3} b
                                                    INNER JOIN  {tbName.Item2} c ON  c.FRowId=b.FRowId 
                                                    WHERE  {sqlCardChoose} ) ";
                // This delete uses the same rule-to-row join in a subquery. It must run before the
                // rules and rows it joins are deleted, or it would match nothing.
                sqlObjs.Add(new SqlObject(sqlDelBck_isnap, GetParam(cidArray)));

                // sqlobj5.插入规则表
                StringBuilder sb2 = new StringBuilder();
                // Rules are copied through their row's FCId and deleted below by FRowId, while the
                // rows still exist.
                sb2.AppendLine($"INSERT INTO t_BF_Snap_Rule(FRulePKId,FRowId,FRuleInfoId,FCurOper,FHisOper,FRValueInfos) ");
                sb2.AppendLine("SELECT a.FRulePKId,a.FRowId,a.FRuleInfoId,a.FCurOper,a.FHisOper,a.FRValueInfos  ");
                sb2.AppendFormat($"FROM  {tbName.Item3}  a  INNER JOIN  {tbName.Item2} b ON  a.FRowId=b.FRowId  ");
                sb2.AppendFormat(" WHERE {0} ", sqlCardChoose).AppendLine();
                List<SqlParam> lstParams_r3 = new List<SqlParam>();
                lstParams_r3.Add(GetParam(cidArray));
                sqlObjs.Add(new SqlObject(sb2.ToString(), lstParams_r3));

                // sqlobj6.删除归档库（历史库）快照规则
                string sqlDelBck2 = $@"DELETE  FROM {tbName.Item3}  where  FRowId in  
                                        (SELECT b.FRowId FROM  {tbName.Item2} b 
                                           where {sqlCardChoose} ) ";
                sqlObjs.Add(new SqlObject(sqlDelBck2, GetParam(cidArray)));

                // sqlobj7.快照行插入当前快照行表
                StringBuilder sb3 = new StringBuilder();
                // Rows carry FCID directly, so they are copied and deleted with the plain
                // condition. Their delete runs last within each source.
                sb3.AppendLine($"INSERT INTO t_BF_Snap_Row(FRowId,FCID,FBillInfoId,FSId,FTId,FAmounts) ");
                sb3.AppendLine("SELECT a.FRowId,a.FCID,a.FBillInfoId,a.FSId,a.FTId,a.FAmounts ");
                sb3.AppendFormat($"FROM  {tbName.Item2} a  ");
                sb3.AppendFormat(" WHERE {0} ", sqlCardChoose).AppendLine();
                var cids1 = new List<SqlParam>();
                cids1.Add(GetParam(cidArray));
                sqlObjs.Add(new SqlObject(sb3.ToString(), cids1));

                string sqlDelBck3 = $@"DELETE FROM {tbName.Item2} WHERE {sqlCardChoose} ";
                sqlObjs.Add(new SqlObject(sqlDelBck3, GetParam(cidArray)));
            }

            // All statements for both sources commit or roll back together, so a failure leaves
            // the history, backup and current tables as they were before the batch.
            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                DBUtils.ExecuteBatch(Context, sqlObjs);
                scope.Complete();
            }
        }

        /// <summary>
        /// 生成快照ID参数
        /// </summary>
        /// <param name="cidArray">快照ID</param>
        /// <returns>参数</returns>
        private SqlParam GetParam(string[] cidArray)
        {
            // Returns the parameter in the form that matches the condition built for the same
            // array: scalar for one id, table-valued for more. A new object is created on every
            // call, so each SqlObject gets its own parameter instance.
            if (cidArray.Length == 1)
            {
                return new SqlParam("@FCID", KDDbType.AnsiString, cidArray[0]);
            }
            return new SqlParam("@FCID", KDDbType.udt_varchartable, cidArray);
        }
        #endregion

        /// <summary>
        /// 读取流程实例与历史流程实例，仅涉及read
        /// </summary>
        /// <param name="args"></param>
        public ReadInstDatasWithHisResult ReadInstDatasWithHis(ReadInstDatasWithHisArgs args)
        {
            // Fills session temp tables with instance data for the requested rows, drawn from
            // current, history, backup and archived storage, and returns their names in result.
            // The master-id table and the requested tables are left for the caller.
            ReadInstDatasWithHisResult result = new ReadInstDatasWithHisResult();
            string sTmpTableInstBack = string.Empty;
            string sTmpTableEntryBack = string.Empty;
            string sTmpTableAmountBack = string.Empty;

            // Holds one flag per source table, set by ReadMasterIdsNeedMerge when that table holds
            // instances of the selected masters. Sources left false are skipped below.
            // Case-insensitive keys let either casing of a table name find its flag.
            Dictionary<string, bool> dicExist = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            dicExist.Add("t_BF_Instance", false);
            dicExist.Add("t_BF_InstanceHis", false);
            dicExist.Add("t_BF_InstBackUp", false);

            // 1.创建实例主表临时表
            result.TmpTableMasterIds = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTANCEMASTERIDS", "(FMASTERID VARCHAR(36))");

            // 2.获取需要合并的实例Id
            result.TmpTableMasterIdsCount = this.ReadMasterIdsNeedMerge(args, result.TmpTableMasterIds, ref sTmpTableInstBack, ref sTmpTableEntryBack, ref sTmpTableAmountBack, ref dicExist);

            // 3.按需创建相关临时表
            bool isGetEntry = args.IsGetEntry || args.IsGetAmount;
            // Amounts are copied by joining the entry temp table, and entries by joining the
            // instance temp table. Asking for amounts therefore forces both helper tables, and
            // asking for entries forces the instance table.
            bool isCreateInstTmp = args.IsGetInst || args.IsGetEntry || args.IsGetAmount;
            if (isCreateInstTmp)
            {
                result.TmpTableInst = this.CreateInstAllTmpTable();
            }
            if (isGetEntry)
            {
                result.TmpTableEntry = this.CreateInstEntryAllTmpTable();
            }
            if (args.IsGetAmount)
            {
                result.TmpTableAmount = this.CreateInstAmountAllTmpTable();
            }

            // Current tables keep table numbers as text, while the other sources keep integer
            // sequences. The fourth tuple item tells CopyInstancesToTmpTable which form to convert
            // from.
            bool isHisTable = true;
            List<Tuple<string, string, string, bool>> tbNames = new List<Tuple<string, string, string, bool>>();
            if (dicExist["t_BF_Instance"])
            {
                tbNames.Add(new Tuple<string, string, string, bool>("t_BF_Instance", "t_BF_InstanceEntry", "t_BF_InstanceAmount", !isHisTable));
            }
            if (dicExist["t_BF_InstanceHis"])
            {
                tbNames.Add(new Tuple<string, string, string, bool>("t_BF_InstanceHis", "t_BF_InstanceEntryHis", "t_BF_InstanceAmountHis", isHisTable));
            }
            if (dicExist["t_BF_InstBackUp"])
            {
                tbNames.Add(new Tuple<string, string, string, bool>("t_BF_InstBackUp", "t_BF_InstEntryBackUp", "t_BF_InstAmountBackUp", isHisTable));
            }
            // Archived data takes part only when ReadMasterIdsNeedMerge created the unpacked temp
            // tables. It is always read in that case, since dicExist is not consulted for it.
            if (!string.IsNullOrWhiteSpace(sTmpTableInstBack))
            {
                tbNames.Add(new Tuple<string, string, string, bool>(sTmpTableInstBack, sTmpTableEntryBack, sTmpTableAmountBack, isHisTable));
            }
            // The order is current, history, backup, then archive. Each copy appends to the same
            // result temp tables.
            foreach (var tbName in tbNames)
            {
                this.CopyInstancesToTmpTable(result, tbName.Item1, tbName.Item2, tbName.Item3, tbName.Item4, args);
            }
            // The archive temp tables are no longer needed once their rows are in the result
            // tables.
            if (!string.IsNullOrWhiteSpace(sTmpTableInstBack))
            {
                DBUtils.DropSessionTemplateTable(this.Context, sTmpTableInstBack);
                DBUtils.DropSessionTemplateTable(this.Context, sTmpTableEntryBack);
                DBUtils.DropSessionTemplateTable(this.Context, sTmpTableAmountBack);
            }
            // A helper table that was created only as a join source for entries or amounts is
            // dropped here. The result then keeps only the tables the args asked for.
            if (isCreateInstTmp && !args.IsGetInst)
            {
                DBUtils.DropSessionTemplateTable(this.Context, result.TmpTableInst);
            }
            if (isGetEntry && !args.IsGetEntry)
            {
                DBUtils.DropSessionTemplateTable(this.Context, result.TmpTableEntry);
            }
            return result;
        }

        #region 判断单据是否有下推、是否占用下推

        /// <summary>
        /// 判断单据是否下推破坏
        /// </summary>
        /// <param name="sTableName">实体标识</param>
        /// <param name="entityIds">分录ID</param>
        /// <returns>下推破坏结果</returns> 
        public bool EntityRowsIsPushValidateBreak(string sTableName, IEnumerable<long> entityIds)
        {
            // Passing true omits the FIsBreak=0 condition, so routes marked as broken also count
            // as pushed.
            return this.IsPushValidate(sTableName, entityIds, true);
        }

        /// <summary>
        /// 判断单据下推的方法
        /// </summary>
        /// <param name="sTableName">来源实体</param>
        /// <param name="entityIds">来源实体的分录ID</param>
        /// <param name="isBreak">是否进行下推破坏</param>
        /// <returns></returns>
        private bool IsPushValidate(string sTableName, IEnumerable<long> entityIds, bool isBreak)
        {
            bool result = false;
            if (entityIds == null)
            {
                return result;
            }
            // Zero ids and duplicates are removed first. A null input, or one with only zeros,
            // returns false without running any query.
            long[] arrEntityIds = entityIds.Where(e => e != 0).Distinct().ToArray();
            int entityCount = arrEntityIds.Count();
            if (entityCount == 0)
            {
                return result;
            }
            bool isHisTable = true;

            // 依据实体标识，获取表设义的属性
            BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
            // Without a table definition the rows cannot be matched in the integer-keyed sources,
            // so the method returns false.
            TableDefine tbDefine = _reader.GetTableDefine(sTableName);
            if (tbDefine == null)
            {
                return false;
            }

            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                using (var sessionScope = new SessionScope())
                {
                    string sTmpTableInst = string.Empty;
                    string sTmpTableEntry = string.Empty;
                    string sTmpTableAmount = string.Empty;

                    // *把归档实例文件，移动到实例文件备份表*
                    HashSet<long> hisIds = this.ReadArchiveFiles(tbDefine, arrEntityIds);
                    // Archive files whose log lists these ids as target rows are unpacked into
                    // three temp tables. Only the entry temp table is searched below.
                    if (hisIds.Count > 0)
                    {
                        sTmpTableInst = this.CreateInstBackUpTmpTable();
                        sTmpTableEntry = this.CreateInstEntryBackUpTmpTable();
                        sTmpTableAmount = this.CreateInstAmountBackUpTmpTable();
                        this.MoveArchiveFileToTmpTable(hisIds, sTmpTableInst, sTmpTableEntry, sTmpTableAmount);
                    }

                    // Both parameters are built once and reused throughout the loop: the table
                    // name for the current table, and the sequence for the other sources.
                    SqlParam sqlSTableName = new SqlParam("@FSTableName", KDDbType.AnsiString, sTableName);
                    SqlParam sqlSTableId = new SqlParam("@FSTableId", KDDbType.Int32, tbDefine.Seq);
                    // 处理实例数据按表循环匹配
                    List<Tuple<string, bool>> lstTbNames = new List<Tuple<string, bool>>();
                    lstTbNames.Add(new Tuple<string, bool>("t_BF_InstanceEntry", !isHisTable));
                    lstTbNames.Add(new Tuple<string, bool>("t_BF_InstanceEntryHis", isHisTable));
                    lstTbNames.Add(new Tuple<string, bool>("t_BF_InstEntryBackUp", isHisTable));
                    if (!string.IsNullOrWhiteSpace(sTmpTableEntry))
                    {
                        lstTbNames.Add(new Tuple<string, bool>(sTmpTableEntry, isHisTable));
                    }

                    // Sources are checked in order, and the loop stops at the first one with a
                    // matching route. Archived data is still unpacked beforehand, even when the
                    // current table alone would answer.
                    foreach (var item in lstTbNames)
                    {
                        int iCount = 0;
                        // 拼接SQL按FSid匹配就可以了
                        if (item.Item2)
                        {
                            // The id list is passed as a table-valued @FID parameter. isBreak
                            // decides whether the FIsBreak=0 condition is inserted into the text.
                            string sqlCardChoose = StringUtils.GetSqlWithCardinality(entityCount, "@FID", 1);
                            string strExecSql = $"SELECT count(FRouteId) FROM {item.Item1} WHERE FSTableId = @FSTableId  {(isBreak ? string.Empty : "AND FIsBreak=0")} AND FSID IN {sqlCardChoose} ";
                            SqlParam sqlParam = new SqlParam("@FID", KDDbType.udt_inttable, arrEntityIds);
                            iCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0, sqlSTableId, sqlParam);
                        }
                        else
                        {
                            string sqlCardChoose = StringUtils.GetSqlWithCardinality(entityCount, "@FID", 1);
                            string strExecSql = $"SELECT count(FRouteId) FROM {item.Item1} WHERE FSTableName = @FSTableName  {(isBreak ? string.Empty : "AND FIsBreak=0")} AND FSID IN {sqlCardChoose} ";
                            SqlParam sqlParam = new SqlParam("@FID", KDDbType.udt_inttable, arrEntityIds);
                            iCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0, sqlSTableName, sqlParam);
                        }
                        if (iCount > 0)
                        {
                            result = true;
                            break;
                        }
                    }

                    // Temp tables exist only if archived files were found. All three are dropped
                    // before the session scope ends.
                    if (!string.IsNullOrWhiteSpace(sTmpTableEntry))
                    {
                        DBUtils.DropSessionTemplateTable(this.Context, sTmpTableInst);
                        DBUtils.DropSessionTemplateTable(this.Context, sTmpTableEntry);
                        DBUtils.DropSessionTemplateTable(this.Context, sTmpTableAmount);
                    }
                }
                // Complete is reached whether or not a row matched. Only an exception leaves the
                // transaction uncommitted.
                scope.Complete();
            }
            return result;
        }

        /// <summary>
        /// 获取下推的单据体Id
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="entityIds"></param>
        /// <returns></returns>
        public HashSet<long> GetPushEntityRows(string sTableName, IEnumerable<long> entityIds)
        {
            // Returns the distinct source row ids among entityIds that appear as FSID in any
            // source, with no FIsBreak filter. Null, all-zero or unknown-table input yields an
            // empty set.
            HashSet<long> result = new HashSet<long>();
            if (entityIds == null)
            {
                return result;
            }
            long[] arrEntityIds = entityIds.Where(e => e != 0).Distinct().ToArray();
            int entityCount = arrEntityIds.Count();
            if (entityCount == 0)
            {
                return result;
            }

            bool isHisTable = true;

            // 依据实体标识，获取表设义的属性
            BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
            TableDefine tbDefine = _reader.GetTableDefine(sTableName);
            if (tbDefine == null)
            {
                return result;
            }

            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                using (var sessionScope = new SessionScope())
                {
                    string sTmpTableInst = string.Empty;
                    string sTmpTableEntry = string.Empty;
                    string sTmpTableAmount = string.Empty;

                    // *把归档实例文件，移动到实例文件备份表*
                    HashSet<long> hisIds = this.ReadArchiveFiles(tbDefine, arrEntityIds);
                    if (hisIds.Count > 0)
                    {
                        sTmpTableInst = this.CreateInstBackUpTmpTable();
                        sTmpTableEntry = this.CreateInstEntryBackUpTmpTable();
                        sTmpTableAmount = this.CreateInstAmountBackUpTmpTable();
                        this.MoveArchiveFileToTmpTable(hisIds, sTmpTableInst, sTmpTableEntry, sTmpTableAmount);
                    }

                    SqlParam sqlSTableName = new SqlParam("@FSTableName", KDDbType.AnsiString, sTableName);
                    SqlParam sqlSTableId = new SqlParam("@FSTableId", KDDbType.Int32, tbDefine.Seq);
                    // 处理实例数据按表循环匹配
                    List<Tuple<string, bool>> lstTbNames = new List<Tuple<string, bool>>();
                    lstTbNames.Add(new Tuple<string, bool>("t_BF_InstanceEntry", !isHisTable));
                    lstTbNames.Add(new Tuple<string, bool>("t_BF_InstanceEntryHis", isHisTable));
                    lstTbNames.Add(new Tuple<string, bool>("t_BF_InstEntryBackUp", isHisTable));
                    if (!string.IsNullOrWhiteSpace(sTmpTableEntry))
                    {
                        lstTbNames.Add(new Tuple<string, bool>(sTmpTableEntry, isHisTable));
                    }

                    // Unlike the count checks, every source is queried here. Results merge in the
                    // HashSet, so an id found in several sources appears once.
                    foreach (var item in lstTbNames)
                    {
                        List<SqlParam> sqlParams = new List<SqlParam>();
                        // 拼接SQL按FSid匹配就可以了
                        string strExecSql = string.Empty;
                        if (item.Item2)
                        {
                            string sqlCardChoose = StringUtils.GetSqlWithCardinality(entityCount, "@FID", 1);
                            strExecSql = $"SELECT FSID FROM {item.Item1} WHERE FSTableId = @FSTableId  AND FSID IN {sqlCardChoose} ";
                            SqlParam sqlParam = new SqlParam("@FID", KDDbType.udt_inttable, arrEntityIds);
                            sqlParams.Add(sqlSTableId);
                            sqlParams.Add(sqlParam);
                        }
                        else
                        {
                            string sqlCardChoose = StringUtils.GetSqlWithCardinality(entityCount, "@FID", 1);
                            strExecSql = $"SELECT FSID FROM {item.Item1} WHERE FSTableName = @FSTableName AND FSID IN {sqlCardChoose} ";
                            SqlParam sqlParam = new SqlParam("@FID", KDDbType.udt_inttable, arrEntityIds);
                            sqlParams.Add(sqlSTableName);
                            sqlParams.Add(sqlParam);
                        }
                        using (IDataReader reader = DBUtils.ExecuteReader(this.Context, strExecSql, sqlParams))
                        {
                            while (reader.Read())
                            {
                                result.Add(Convert.ToInt64(reader["FSID"]));
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(sTmpTableEntry))
                    {
                        DBUtils.DropSessionTemplateTable(this.Context, sTmpTableInst);
                        DBUtils.DropSessionTemplateTable(this.Context, sTmpTableEntry);
                        DBUtils.DropSessionTemplateTable(this.Context, sTmpTableAmount);
                    }
                }
                scope.Complete();
            }
            return result;
        }

        /// <summary>
        /// 判断单据是否下推
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="entityIds"></param>
        /// <returns></returns>
        public bool EntityRowsIsPush(string sTableName, IEnumerable<long> entityIds)
        {
            // Passing false keeps the FIsBreak=0 condition, so routes marked as broken do not
            // count.
            return this.IsPushValidate(sTableName, entityIds, false);
        }

        /// <summary>
        /// 判断单据是否下推
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public bool EntityRowsIsPush(string sTableName, long entityId)
        {
            // An id of 0 is treated as no row and returns false without any query.
            if (entityId == 0)
            {
                return false;
            }
            bool result = false;
            bool isHisTable = true;

            BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
            TableDefine tbDefine = _reader.GetTableDefine(sTableName);
            if (tbDefine == null)
            {
                return false;
            }

            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                using (var sessionScope = new SessionScope())
                {
                    string sTmpTableInst = string.Empty;
                    string sTmpTableEntry = string.Empty;
                    string sTmpTableAmount = string.Empty;

                    // *把归档实例文件，移动到实例文件备份表*
                    HashSet<long> hisIds = this.ReadArchiveFiles(tbDefine, new HashSet<long>() { entityId });
                    // The archive lookup uses a one-element set. When files are found, the
                    // unpacked entries are searched as a fourth source.
                    if (hisIds.Count > 0)
                    {
                        sTmpTableInst = this.CreateInstBackUpTmpTable();
                        sTmpTableEntry = this.CreateInstEntryBackUpTmpTable();
                        sTmpTableAmount = this.CreateInstAmountBackUpTmpTable();
                        this.MoveArchiveFileToTmpTable(hisIds, sTmpTableInst, sTmpTableEntry, sTmpTableAmount);
                    }

                    SqlParam sqlSTableName = new SqlParam("@FSTableName", KDDbType.AnsiString, sTableName);
                    SqlParam sqlSTableId = new SqlParam("@FSTableId", KDDbType.Int32, tbDefine.Seq);
                    // A scalar parameter replaces the table-valued list used by the multi-row
                    // overload. These queries always filter on FIsBreak=0.
                    SqlParam sqlSId = new SqlParam("@FSID", KDDbType.Int64, entityId);

                    // 处理实例数据按表循环匹配
                    List<Tuple<string, bool>> lstTbNames = new List<Tuple<string, bool>>();
                    lstTbNames.Add(new Tuple<string, bool>("t_BF_InstanceEntry", !isHisTable));
                    lstTbNames.Add(new Tuple<string, bool>("t_BF_InstanceEntryHis", isHisTable));
                    lstTbNames.Add(new Tuple<string, bool>("t_BF_InstEntryBackUp", isHisTable));
                    if (!string.IsNullOrWhiteSpace(sTmpTableEntry))
                    {
                        lstTbNames.Add(new Tuple<string, bool>(sTmpTableEntry, isHisTable));
                    }

                    foreach (var item in lstTbNames)
                    {
                        int iCount = 0;
                        // 拼接SQL按FSid匹配就可以了
                        if (item.Item2)
                        {
                            string strExecSql = $"SELECT count(FRouteId) FROM {item.Item1} WHERE FSTableId = @FSTableId AND FSID = @FSID AND FIsBreak=0";
                            iCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0, sqlSTableId, sqlSId);
                        }
                        else
                        {
                            string strExecSql = $"SELECT count(FRouteId) FROM {item.Item1} WHERE FSTableName = @FSTableName AND FSID = @FSID AND FIsBreak=0";
                            iCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0, sqlSTableName, sqlSId);
                        }
                        if (iCount > 0)
                        {
                            result = true;
                            break;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(sTmpTableEntry))
                    {
                        DBUtils.DropSessionTemplateTable(this.Context, sTmpTableInst);
                        DBUtils.DropSessionTemplateTable(this.Context, sTmpTableEntry);
                        DBUtils.DropSessionTemplateTable(this.Context, sTmpTableAmount);
                    }
                }
                scope.Complete();
            }
            return result;
        }

        #endregion

        #region 判断快照是否在历史库中存在同快照键的数据

        /// <summary>
        /// 判断流程实例是否存在于历史表中
        /// </summary>
        /// <param name="tableName">表编码</param>
        /// <param name="entityIds">表ID</param>
        public bool InstanceInHisTable(string tableName, IEnumerable<long> entityIds)
        {
            // Checks only the history entry table, the backup entry table and the archive log for
            // target rows, matching on FTTableId and FTID. The current table is not searched. The
            // first source with a match ends the search.
            bool isInHis = false;
            // An empty table name or an empty id set returns false. entityIds is enumerated again
            // for every count below.
            if (string.IsNullOrWhiteSpace(tableName) || entityIds.Count() == 0)
            {
                return isInHis;
            }

            // 1.依据实体标识，获取表Id
            BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
            TableDefine tableDefine = _reader.GetTableDefine(tableName);
            // All three sources store integer table sequences. A definition without one (Seq 0)
            // cannot match, so the method returns false.
            if (tableDefine == null || tableDefine.Seq == 0)
            {
                return isInHis;
            }

            // 2.依据表Id查找单据
            SqlParam sqlTTableId = new SqlParam("@FTTableID", KDDbType.Int32, tableDefine.Seq);
            // The archive log is listed because archived rows are logged per target row, with the
            // same FTTableId and FTId columns as the entry tables.
            List<string> lstTb = new List<string>() { "t_BF_InstanceEntryHis", "t_BF_InstEntryBackUp", _archiveLogTable };
            foreach (var item in lstTb)
            {
                int iCount = 0;
                // The id filter changes with the count. One id uses a scalar parameter, up to 50
                // are written inline, up to 500 use a table-valued parameter joined as t1, and
                // more are loaded into a temp table. For example, 300 ids take the third path with
                // the distinct array as @FID.
                if (entityIds.Count() == 1)
                {
                    string strExecSql = $"SELECT count(FTID) FROM {item} WHERE FTTableId = @FTTableID AND FTID = @FTID ";
                    SqlParam sqlParam = new SqlParam("@FTID", KDDbType.Int64, entityIds.ElementAt(0));
                    iCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0, sqlTTableId, sqlParam);
                }
                else if (entityIds.Count() <= 50)
                {
                    // Duplicates are not removed on this path. IN ignores them, and only whether
                    // the count exceeds 0 is used.
                    string strExecSql = $"SELECT count(1) FROM {item} WHERE FTTableId = @FTTableID AND  FTID in ({string.Join(",", entityIds)}) ";
                    iCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0, sqlTTableId);
                }
                else if (entityIds.Count() <= 500)
                {
                    long[] arrIds = entityIds.Distinct().ToArray();
                    // 大于50的，走批量参数关联查询
                    string sqlCardChoose = StringUtils.GetSqlWithCardinality(arrIds.Length, "@FID", 1);
                    string strExecSql = $"SELECT count(1) FROM {item} t0 INNER JOIN {sqlCardChoose} t1 on t0.FTID = t1.FID WHERE t0.FTTableId = @FTTableID  ";
                    SqlParam sqlParam = new SqlParam("@FID", KDDbType.udt_inttable, arrIds);
                    iCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0, sqlTTableId, sqlParam);
                }
                else
                {
                    // The temp table built by BFUtils belongs to this session scope. Item1 is its
                    // name and Item2 is the row source joined as t1.
                    using (var sessionScope = new SessionScope())
                    {
                        // 大于500的，换临时表批量查询的方式运算
                        var tableInfo = BFUtils.CreateTempTbWithCardinality(this.Context, entityIds, null);
                        string strExecSql = $"SELECT count(1) FROM {item} t0 INNER JOIN ({tableInfo.Item2}) t1 on t0.FTID = t1.FID WHERE t0.FTTableId = @FTTableID  ";
                        iCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0, sqlTTableId);
                        if (tableInfo != null && !string.IsNullOrWhiteSpace(tableInfo.Item1))
                        {
                            DBUtils.DropSessionTemplateTable(this.Context, tableInfo.Item1);
                        }
                    }
                }

                if (iCount > 0)
                {
                    isInHis = true;
                    break;
                }
            }

            return isInHis;
        }

        /// <summary>
        /// 判断快照是否有映射一笔数据在实例历史表中
        /// </summary>
        /// <param name="cids"></param>
        /// <returns></returns>
        public bool SnapInHisTable(IEnumerable<string> cids)
        {
            // Looks for any of the snapshot ids in the history table and then the backup snapshot
            // table, and stops at the first hit. Null or empty input returns false.
            bool isInHis = false;
            if (cids == null)
            {
                return isInHis;
            }
            int entityCount = cids.Count();
            if (entityCount == 0)
            {
                return isInHis;
            }
            string sqlCardChoose = string.Empty;
            // One id uses equality, and more use the cardinality IN list with distinct ids. The
            // choice follows the raw count, so two equal ids take the multi-value path with a
            // one-element array.
            if (entityCount == 1)
            {
                sqlCardChoose = " FCId = @FCID ";
            }
            else
            {
                var sqlCardWithC = StringUtils.GetSqlWithCardinality(cids.Distinct().Count(), "@FCID", 2);
                sqlCardChoose = " FCId IN  " + sqlCardWithC;
            }
            List<string> lstTb = new List<string>() { "t_BF_InstanceSnapHis", "t_BF_SnapBackUp" };
            foreach (var item in lstTb)
            {
                string strExecSql = $"SELECT count(FCId) FROM {item} WHERE {sqlCardChoose} ";
                SqlParam sqlParam = null;
                if (entityCount == 1)
                {
                    sqlParam = new SqlParam("@FCID", KDDbType.AnsiString, cids.ElementAt(0));
                }
                else
                {
                    sqlParam = new SqlParam("@FCID", KDDbType.udt_varchartable, cids.Distinct().ToArray());
                }
                int iCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0, sqlParam);
                if (iCount > 0)
                {
                    isInHis = true;
                    break;
                }
            }
            return isInHis;
        }

        /// <summary>
        /// 返回在历史库中有匹配的快照ID
        /// </summary>
        /// <param name="cids"></param>
        /// <returns></returns>
        public IEnumerable<string> GetSnapIdInHis(IEnumerable<string> cids)
        {
            // Returns the subset of cids found in the history or backup snapshot tables. Null or
            // empty input returns an empty set.
            HashSet<string> hsFCID = new HashSet<string>();
            if (cids == null || cids.Count() == 0)
            {
                return hsFCID;
            }

            List<string> tabNames = new List<string> { "t_BF_InstanceSnapHis", "t_BF_SnapBackUp" };
            List<string> lstFCID = cids.ToList();
            foreach (string tabName in tabNames)
            {
                // Ids already found in history are removed before backup is queried. If none
                // remain, the backup table is skipped.
                if (hsFCID.Count > 0)
                {
                    lstFCID.RemoveAll(x => hsFCID.Contains(x));
                    if (lstFCID.Count == 0)
                    {
                        continue;
                    }
                }
                var sql = $"SELECT t0.FCId FROM {tabName} t0 ";

                // GetSqlWithPKFilter adds the id filter on t0.FCId and returns the SQL text
                // together with its parameters.
                var result = QueryUtil.GetSqlWithPKFilter(sql, "t0.FCId", lstFCID, true);
                using (IDataReader reader = DBUtils.ExecuteReader(this.Context, result.Item1, result.Item2))
                {
                    while (reader.Read())
                    {
                        hsFCID.Add(reader["FCId"].ToString());
                    }
                }
            }
            return hsFCID;
        }

        #endregion


        /// <summary>
        /// 备份流程实例
        /// </summary>
        private void BackUpInstances()
        {
            // The backup stage runs before the history stage. Its selection reads FBackUpTime,
            // which the history move sets to now, so instances that reach history in this run are
            // not considered for backup in the same run.
            this.MoveInstAllToBack();
            this.MoveInstAllToHis();
        }

        /// <summary>
        /// 备份快照
        /// </summary>
        private void BackUpSnaps()
        {
            // With the data-upgrade setting on, snapshots move together with their rows, rules and
            // rule values, whatever their FFVersion. Otherwise only the snapshot table moves, and
            // FFVersion '1' rows stay behind. In both paths, history-to-backup runs before
            // current-to-history.
            if (KDConfiguration.Current.IsEnabelBFDataUpgrade)
            {
                this.MoveSnapToBack2();
                this.MoveSnapToHis2();
                return;
            }
            this.MoveSnapToBack();
            this.MoveSnapToHis();
        }

        #region 备份实例

        /// <summary>
        /// 流程实例由当前表向历史表的移动
        /// </summary>
        private void MoveInstAllToHis()
        {
            // 1.1.创建实例主表临时表
            var sTmpTableMasterIds = string.Empty;
            // The master-id table is a regular temp table from TemporaryTableUtil, not a session
            // table. It is dropped in finally even when a batch throws. If creation itself fails,
            // the name stays empty and the drop is skipped.
            try
            {
                sTmpTableMasterIds = this.CreateMasterIdTmpTable();
                // 1.2.读取需要备份到历史的主表Id
                this.InsertMasterIdsNeedToHis(sTmpTableMasterIds);

                // 1.3.初始化批次
                int batch = 0;
                // Batches cover ROW_NUMBER ranges of the temp table. With a batch count of 1000,
                // batch 0 covers FID 1 to 1000 and batch 1 covers 1001 to 2000. The loop ends at
                // the first empty range or after InstMaxBatch batches.
                int batchCount = BatchCountInfo.InstBatchCount;
                int minGridRowNumber = batch * batchCount + 1;
                int maxGridRowNumber = (batch + 1) * batchCount;

                string strExecSql = $"SELECT Count(FInstanceId) FROM {sTmpTableMasterIds} WHERE FID >= @BeginIndex AND FID <= @EndIndex ";
                int rsCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0,
                                                                        new SqlParam("@BeginIndex", KDDbType.Int32, minGridRowNumber),
                                                                        new SqlParam("@EndIndex", KDDbType.Int32, maxGridRowNumber));
                // Each batch commits separately. A failure keeps earlier batches moved and leaves
                // the failing batch in the current tables.
                while (rsCount > 0 && batch < BatchCountInfo.InstMaxBatch)
                {
                    // 1.4.备份三个表
                    List<SqlObject> lstSqlObj = new List<SqlObject>();

                    // 1.4.1.把流程实例关联关系的数据移动到历史表
                    this.MoveAmountToHis(sTmpTableMasterIds, minGridRowNumber, maxGridRowNumber, ref lstSqlObj);

                    // 1.4.2.把流程实例执行分录(明细)的数据移动到历史表
                    this.MoveEntryToHis(sTmpTableMasterIds, minGridRowNumber, maxGridRowNumber, ref lstSqlObj);

                    // 1.4.3.把流程实例执行主表的数据移动到历史表
                    this.MoveInstToHis(sTmpTableMasterIds, minGridRowNumber, maxGridRowNumber, ref lstSqlObj);

                    // Statements run in the order they were appended: amounts, entries, masters.
                    // Each delete finds its rows through t_BF_Instance, and the amount delete also
                    // through the entries, so instance rows must be deleted last or the earlier
                    // deletes would match nothing.
                    using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                    {
                        DBUtils.ExecuteBatch(this.Context, lstSqlObj);
                        scope.Complete();
                    }

                    // 1.5.进入下一批处理
                    batch++;
                    minGridRowNumber = batch * batchCount + 1;
                    maxGridRowNumber = (batch + 1) * batchCount;
                    rsCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0,
                                                                          new SqlParam("@BeginIndex", KDDbType.Int32, minGridRowNumber),
                                                                          new SqlParam("@EndIndex", KDDbType.Int32, maxGridRowNumber));
                }
            }
            finally
            {
                // 删除主表临时表
                if (sTmpTableMasterIds.Length > 0)
                {
                    HashSet<string> tabNames = new HashSet<string> { sTmpTableMasterIds };
                    TemporaryTableUtil.DropTable(this.Context, tabNames);
                }
            }
        }
        /// <summary>
        /// 流程实例向备份移动
        /// </summary>
        private void MoveInstAllToBack()
        {
            // Same batched pattern as MoveInstAllToHis, moving history rows into the backup tables
            // for the masters chosen by InsertInstanceIdsNeedToBack.
            var sTmpTableMasterIds = string.Empty;
            try
            {
                // 1.1.创建实例主表临时表
                sTmpTableMasterIds = this.CreateMasterIdTmpTable();
                // 1.2.读取需要备份的主表Id
                this.InsertInstanceIdsNeedToBack(sTmpTableMasterIds);
                // 1.3.初始化批次
                int batch = 0;
                // 读取需要备份的历史主表Id
                int batchCount = BatchCountInfo.InstBatchCount;
                int minGridRowNumber = batch * batchCount + 1;
                int maxGridRowNumber = (batch + 1) * batchCount;

                string strExecSql = $"SELECT Count(FInstanceId) FROM {sTmpTableMasterIds} WHERE FID >= @BeginIndex AND FID <= @EndIndex ";
                int rsCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0,
                                                                     new SqlParam("@BeginIndex", KDDbType.Int32, minGridRowNumber),
                                                                     new SqlParam("@EndIndex", KDDbType.Int32, maxGridRowNumber));
                while (rsCount > 0 && batch < BatchCountInfo.InstMaxBatch)
                {
                    // 1.4.备份三个表
                    List<SqlObject> lstSqlObj = new List<SqlObject>();

                    // 1.4.1.把流程实例关联关系的数据移动到备份
                    this.MoveAmountToBack(sTmpTableMasterIds, minGridRowNumber, maxGridRowNumber, ref lstSqlObj);

                    // 1.4.2.把流程实例执行分录(明细)的数据移动到备份
                    this.MoveEntryToBack(sTmpTableMasterIds, minGridRowNumber, maxGridRowNumber, ref lstSqlObj);

                    // 1.4.3.把流程实例执行主表的数据移动到备份
                    this.MoveInstToBack(sTmpTableMasterIds, minGridRowNumber, maxGridRowNumber, ref lstSqlObj);

                    // Amounts, entries and masters run in that order again, because the amount and
                    // entry deletes locate their rows through t_BF_InstanceHis and
                    // t_BF_InstanceEntryHis.
                    using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                    {
                        DBUtils.ExecuteBatch(this.Context, lstSqlObj);
                        scope.Complete();
                    }
                    // 1.5.进入下一批处理
                    batch++;
                    minGridRowNumber = batch * batchCount + 1;
                    maxGridRowNumber = (batch + 1) * batchCount;
                    rsCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0,
                                                                         new SqlParam("@BeginIndex", KDDbType.Int32, minGridRowNumber),
                                                                         new SqlParam("@EndIndex", KDDbType.Int32, maxGridRowNumber));
                }
            }
            finally
            {
                // 删除主表临时表
                if (sTmpTableMasterIds.Length > 0)
                {
                    HashSet<string> tabNames = new HashSet<string> { sTmpTableMasterIds };
                    TemporaryTableUtil.DropTable(this.Context, tabNames);
                }
            }
        }

        /// <summary>
        /// 把需要备份到历史的实例主表Ids插入给定的临时表
        /// </summary>
        /// <param name="tmpTableMasterIds">临时表</param>
        private void InsertMasterIdsNeedToHis(string tmpTableMasterIds)
        {
            // 移动数据的条件的始终是：表体节点的数据都超过配置时间的才移动
            DateTime currSystemTime = this._currSystemTime.AddMonths(-this._monthToHis);

            // Picks up to InstTopCount masters. inst0 is the master row, and inst1 covers every
            // instance whose FMasterId points to it. The newest FCreateTime across all their
            // entries must be older than _monthToHis months before the captured time, so one
            // recent entry keeps the whole master in the current tables. A master whose instances
            // have no entries is never selected.
            StringBuilder strExecSql = new StringBuilder();
            strExecSql.AppendFormat(@"INSERT INTO {0} (FID, FINSTANCEID) ", tmpTableMasterIds).AppendLine();
            // ROW_NUMBER assigns consecutive FID values from 1 in FInstanceId order, which the
            // batch windows rely on.
            strExecSql.AppendFormat(@" SELECT TOP {0} ROW_NUMBER() OVER(ORDER BY inst0.FInstanceId) AS FId, inst0.FInstanceId AS FInstanceId ", BatchCountInfo.InstTopCount);
            strExecSql.AppendLine(@"  FROM t_BF_Instance inst0 ");
            strExecSql.AppendLine(@" INNER JOIN t_BF_Instance inst1 ON (inst0.FInstanceId = inst1.FMasterId) ");
            strExecSql.AppendLine(@" INNER JOIN t_BF_InstanceEntry instEntry ON (inst1.FInstanceId = instEntry.FInstanceId) ");
            strExecSql.AppendLine(@" GROUP BY inst0.FInstanceId ");
            strExecSql.AppendLine(@"HAVING max(instEntry.FCreateTime) < @NeedToHisTime ");
            DBUtils.Execute(this.Context, strExecSql.ToString(), new SqlParam("@NeedToHisTime", KDDbType.DateTime, currSystemTime));
        }

        /// <summary>
        /// 把需要备份的实例主表Ids插入给定的临时表
        /// </summary>
        /// <param name="tmpTableMasterIds">临时表</param>
        private void InsertInstanceIdsNeedToBack(string tmpTableMasterIds)
        {
            // 移动数据的条件的始终是：数据都超过配置时间的才移动
            DateTime currSystemTime = this._currSystemTime.AddMonths(-this._monthToBK);

            // Groups history instances by FMasterId. It keeps masters whose latest FBackUpTime,
            // stamped when they reached history, is older than _monthToBK months before the
            // captured time. At most InstTopCount masters are numbered, starting from 1.
            StringBuilder strExecSql = new StringBuilder();
            strExecSql.AppendFormat(@"INSERT INTO {0} (FID, FINSTANCEID) ", tmpTableMasterIds).AppendLine();
            strExecSql.AppendFormat(@" SELECT TOP {0} ROW_NUMBER() OVER(ORDER BY inst0.FMasterId) AS FId, inst0.FMasterId AS FInstanceId ", BatchCountInfo.InstTopCount);
            strExecSql.AppendLine(@" FROM t_BF_InstanceHis inst0 ");
            strExecSql.AppendLine(@" GROUP BY inst0.FMasterId ");
            strExecSql.AppendLine(@" HAVING max(inst0.FBackUpTime) < @NeedToBackTime ");
            DBUtils.Execute(this.Context, strExecSql.ToString(), new SqlParam("@NeedToBackTime", KDDbType.DateTime, currSystemTime));
        }

        /// <summary>
        /// 把需要归档到文件的实例主表Ids插入给定的临时表
        /// </summary>
        /// <param name="tmpTableMasterIds">临时表</param>
        private void InsertInstanceIdsNeedToFile(string tmpTableMasterIds)
        {
            // 移动数据的条件的始终是：数据都超过配置时间的才移动
            DateTime currSystemTime = this._currSystemTime.AddMonths(-this._monthToFile);

            // Same selection over the backup instance table, using the _monthToFile cutoff.
            // FBackUpTime there is the time a row reached backup, which includes rows restored
            // from archive files.
            StringBuilder strExecSql = new StringBuilder();
            strExecSql.AppendFormat(@"INSERT INTO {0} (FID, FINSTANCEID) ", tmpTableMasterIds).AppendLine();
            strExecSql.AppendFormat(@" SELECT TOP {0} ROW_NUMBER() OVER(ORDER BY inst0.FMasterId) AS FId, inst0.FMasterId AS FInstanceId ", BatchCountInfo.InstTopCount);
            strExecSql.AppendLine(@" FROM t_BF_InstBackUp inst0 ");
            strExecSql.AppendLine(@" GROUP BY inst0.FMasterId ");
            strExecSql.AppendLine(@" HAVING max(inst0.FBackUpTime) < @NeedToFileTime ");
            DBUtils.Execute(this.Context, strExecSql.ToString(), new SqlParam("@NeedToFileTime", KDDbType.DateTime, currSystemTime));
        }

        /// <summary>
        /// 把实例主表数据从临时表移入历史表(注意连表的更新不支持自关联的更新)
        /// </summary>
        /// <param name="tmpTableMasterIds">临时表</param>
        /// <param name="beginIndex">开始索引</param>
        /// <param name="endIndex">结束索引</param>
        private void MoveInstToHis(string tmpTableMasterIds, int beginIndex, int endIndex, ref List<SqlObject> sqlObjs)
        {
            // Copies every instance whose FMasterId is in the batch window and stamps FBackUpTime
            // with the captured time. It then deletes the same rows using an identical WHERE
            // clause. The delete gets its own parameter list, without @CurrentTime.
            StringBuilder whereSql = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();

            sbSql.AppendLine("INSERT INTO t_BF_InstanceHis(FInstanceId, FFlowId, FSourceId, FMasterId, FStatus, FFirstFormId,FFirstBillId,FFirstBillNo, FStartTime, FBackUpTime) ");
            sbSql.AppendLine("SELECT FInstanceId, FFlowId, FSourceId, FMasterId, FStatus,FFirstFormId,FFirstBillId,FFirstBillNo, FStartTime, @CurrentTime AS FBackUpTime  ");
            sbSql.AppendLine("  FROM t_BF_Instance ");
            whereSql.AppendLine(" WHERE FMasterId IN ");
            whereSql.AppendFormat("(SELECT FInstanceId FROM {0} WHERE FId >= @BeginIndex AND FID <= @EndIndex) ", tmpTableMasterIds);
            sbSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
            lstParams.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

            // 2.数据备份后删除当前表数据
            string deleteSql = $"DELETE FROM t_BF_Instance {whereSql.ToString()}";
            List<SqlParam> lstParams2 = new List<SqlParam>();
            lstParams2.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams2.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(deleteSql, lstParams2));
        }

        /// <summary>
        /// 把实例主表数据从临时表移入备份表(注意连表的更新不支持自关联的更新)
        /// </summary>
        /// <param name="tmpTableMasterIds">临时表</param>
        /// <param name="beginIndex">开始索引</param>
        /// <param name="endIndex">结束索引</param>
        private void MoveInstToBack(string tmpTableMasterIds, int beginIndex, int endIndex, ref List<SqlObject> sqlObjs)
        {
            // Same copy-then-delete pair, from history to backup. The backup row's FBackUpTime is
            // reset to the captured time, which restarts the _monthToFile wait.
            StringBuilder whereSql = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();

            sbSql.AppendLine("INSERT INTO t_BF_InstBackUp(FInstanceId, FFlowId, FSourceId, FMasterId, FStatus, FFirstFormId,FFirstBillId,FFirstBillNo,FStartTime, FBackUpTime) ");
            sbSql.AppendLine("SELECT FInstanceId, FFlowId, FSourceId, FMasterId, FStatus,FFirstFormId,FFirstBillId,FFirstBillNo, FStartTime, @CurrentTime AS FBackUpTime  ");
            sbSql.AppendLine("  FROM t_BF_InstanceHis ");
            whereSql.AppendLine(" WHERE FMasterId IN ");
            whereSql.AppendFormat("       (SELECT FInstanceId FROM {0} WHERE FID >= @BeginIndex AND FID <= @EndIndex ) ", tmpTableMasterIds);
            sbSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
            lstParams.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

            // 数据备份后删除当前表数据
            string deleteSql = $"DELETE FROM t_BF_InstanceHis {whereSql.ToString()} ";
            List<SqlParam> lstParams2 = new List<SqlParam>();
            lstParams2.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams2.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(deleteSql, lstParams2));
        }

        /// <summary>
        /// 生成读取与删除备份实例主表数据的SQL
        /// </summary>
        /// <param name="tmpTableInstIds">临时表</param>
        /// <param name="beginIndex">开始索引</param>
        /// <param name="endIndex">结束索引</param>
        private void MoveInstToFile(string tmpTableInstIds, int beginIndex, int endIndex,
                                        out SqlObject sqlReadData, out SqlObject sqlDelBck)
        {
            // 1.先读取数据
            StringBuilder sbSql = new StringBuilder();
            // Builds the read and delete statements but does not run them. CompressBFData reads
            // through the builder and runs the delete only after the archive file and its log rows
            // are saved.
            StringBuilder whereSql = new StringBuilder();

            sbSql.AppendLine("SELECT FInstanceId, FFlowId, FSourceId, FMasterId, FStatus, FStartTime  ");
            sbSql.AppendLine("  FROM t_BF_InstBackUp ");
            whereSql.AppendLine(" WHERE FMasterId IN ");
            whereSql.AppendFormat("       (SELECT FInstanceId FROM {0} WHERE FID >= @BeginIndex AND FID <= @EndIndex ) ", tmpTableInstIds);
            sbSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlReadData = new SqlObject(sbSql.ToString(), lstParams);

            // 2.数据备份后删除当前表数据
            string deleteSql = $"DELETE FROM t_BF_InstBackUp {whereSql.ToString()} ";
            List<SqlParam> lstParams2 = new List<SqlParam>();
            lstParams2.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams2.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlDelBck = new SqlObject(deleteSql, lstParams2);
        }

        /// <summary>
        /// 把实例表体数据从临时表移入历史表
        /// </summary>
        /// <param name="tmpTableMasterIds">临时表</param>
        /// <param name="beginIndex">开始索引</param>
        /// <param name="endIndex">结束索引</param>
        private void MoveEntryToHis(string tmpTableMasterIds, int beginIndex, int endIndex, ref List<SqlObject> sqlObjs)
        {
            // Current entries store table numbers. This copy converts them to
            // t_BF_TableDefine.FSeq through two left joins, writing 0 when no definition matches
            // the number.
            StringBuilder whereSql = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();

            sbSql.AppendLine("INSERT INTO t_BF_InstanceEntryHis(FRouteId, FInstanceId, FLineId, FSTableId, FSId, FTTableId, FTId, FFirstNode, FCreateTime,FIsBreak, FBackUpTime) ");
            sbSql.AppendLine("SELECT t0.FRouteId, t0.FInstanceId, t0.FLineId, ISNULL(t1.FSeq,0) AS FSTableID, t0.FSId, ISNULL(t2.FSeq,0) AS FTTableId, t0.FTId, t0.FFirstNode, t0.FCreateTime,FIsBreak, @CurrentTime AS FBackUpTime  ");
            sbSql.AppendLine("  FROM t_BF_InstanceEntry t0 ");
            sbSql.AppendFormat("  LEFT JOIN {0} t1 ON (t0.FSTableName = t1.FTableNumber) ", "t_BF_TableDefine").AppendLine();
            sbSql.AppendFormat("  LEFT JOIN {0} t2 ON (t0.FTTableName = t2.FTableNumber) ", "t_BF_TableDefine").AppendLine();
            // Entries are selected through the instances of the batch's masters, because the
            // master-id table holds only master ids.
            whereSql.AppendLine(" WHERE FInstanceId IN ");
            whereSql.AppendFormat("       (SELECT TInst.FInstanceId FROM {0} TMaster ", tmpTableMasterIds).AppendLine();
            whereSql.AppendLine("         INNER JOIN t_BF_Instance TInst ON (TInst.FMasterId = TMaster.FInstanceId) ");
            whereSql.AppendLine("         WHERE FID >= @BeginIndex AND FID <= @EndIndex ");
            whereSql.AppendLine("        )");
            sbSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
            lstParams.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

            // 数据备份后删除当前表数据
            StringBuilder deleteSql = new StringBuilder();
            deleteSql.AppendLine("DELETE FROM t_BF_InstanceEntry ");
            deleteSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams2 = new List<SqlParam>();
            lstParams2.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams2.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(deleteSql.ToString(), lstParams2));
        }

        /// <summary>
        /// 把实例表体数据从临时表移入备份表
        /// </summary>
        /// <param name="tmpTableMasterIds">临时表</param>
        /// <param name="beginIndex">开始索引</param>
        /// <param name="endIndex">结束索引</param>
        private void MoveEntryToBack(string tmpTableMasterIds, int beginIndex, int endIndex, ref List<SqlObject> sqlObjs)
        {
            // History and backup entries share integer table ids, so the copy is column for
            // column. Rows are found through the t_BF_InstanceHis instances of the batch's
            // masters.
            StringBuilder whereSql = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();

            sbSql.AppendLine("INSERT INTO t_BF_InstEntryBackUp(FRouteId, FInstanceId, FLineId, FSTableId, FSId, FTTableId, FTId, FFirstNode, FCreateTime, FIsBreak, FBackUpTime) ");
            sbSql.AppendLine("SELECT FRouteId, FInstanceId, FLineId, FSTableId, FSId, FTTableId, FTId, FFirstNode, FCreateTime,FIsBreak, @CurrentTime AS FBackUpTime  ");
            sbSql.AppendLine("  FROM t_BF_InstanceEntryHis ");
            whereSql.AppendLine(" WHERE FInstanceId IN ");
            whereSql.AppendFormat("       (SELECT instHis.FInstanceId FROM {0} tMaster ", tmpTableMasterIds);
            whereSql.AppendLine("  INNER JOIN t_BF_InstanceHis instHis on instHis.FMasterId = tMaster.FInstanceId ");
            whereSql.AppendLine("  WHERE tMaster.FID >= @BeginIndex AND tMaster.FID <= @EndIndex )  ");
            sbSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
            lstParams.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

            // 数据备份后删除当前表数据
            string deleteSql = $"DELETE FROM t_BF_InstanceEntryHis {whereSql.ToString()}";
            List<SqlParam> lstParams2 = new List<SqlParam>();
            lstParams2.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams2.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(deleteSql, lstParams2));
        }

        /// <summary>
        /// 生成读取与删除备份实例表体数据的SQL
        /// </summary>
        /// <param name="tmpTableInstIds">临时表</param>
        /// <param name="beginIndex">开始索引</param>
        /// <param name="endIndex">结束索引</param>
        private void MoveEntryToFile(string tmpTableInstIds, int beginIndex, int endIndex,
                                        out SqlObject sqlReadData, out SqlObject sqlDelBck)
        {
            // 1.先读取数据
            StringBuilder whereSql = new StringBuilder();
            // Builds the read and delete pair for the backup entries of the batch's masters, found
            // through t_BF_InstBackUp. Nothing runs here.
            StringBuilder sbSql = new StringBuilder();

            sbSql.AppendLine("SELECT FRouteId, FInstanceId, FLineId, FSTableId, FSId, FTTableId, FTId, FFirstNode, FCreateTime, FIsBreak  ");
            sbSql.AppendLine("  FROM t_BF_InstEntryBackUp ");
            whereSql.AppendLine(" WHERE FInstanceId IN ");
            whereSql.AppendFormat("  (SELECT TInst.FInstanceId FROM {0} TMaster ", tmpTableInstIds).AppendLine();
            whereSql.AppendLine("  INNER JOIN t_BF_InstBackUp TInst ON (TInst.FMasterId = TMaster.FInstanceId) ");
            whereSql.AppendLine("  WHERE TMaster.FID >= @BeginIndex AND TMaster.FID <= @EndIndex )");
            sbSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlReadData = new SqlObject(sbSql.ToString(), lstParams);


            // 2.数据备份后删除当前表数据
            string deleteSql = $"DELETE FROM t_BF_InstEntryBackUp {whereSql.ToString()}";
            List<SqlParam> lstParams2 = new List<SqlParam>();
            lstParams2.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams2.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlDelBck = new SqlObject(deleteSql, lstParams2);
        }

        /// <summary>
        /// 把实例关联关系从临时表移入历史表
        /// </summary>
        /// <param name="tmpTableMasterIds">临时表</param>
        /// <param name="beginIndex">开始索引</param>
        /// <param name="endIndex">结束索引</param>
        private void MoveAmountToHis(string tmpTableMasterIds, int beginIndex, int endIndex, ref List<SqlObject> sqlObjs)
        {
            // Builds two CASE expressions from _dctFieldKeyToLetter, so listed field keys are
            // stored as letters and other values pass through the ELSE branch. For example, a row
            // with FSourceField FQty and FTargetField FAmount is written as B and C.
            StringBuilder sbSourceCase = new StringBuilder();
            StringBuilder sbTargetCase = new StringBuilder();

            sbSourceCase.Append("       (CASE ");
            sbTargetCase.Append("       (CASE ");
            foreach (var item in this._dctFieldKeyToLetter)
            {
                sbSourceCase.AppendFormat(@"WHEN FSOURCEFIELD = '{0}' THEN '{1}' ", item.Key, item.Value);
                sbTargetCase.AppendFormat(@"WHEN FTARGETFIELD = '{0}' THEN '{1}' ", item.Key, item.Value);
            }
            sbSourceCase.AppendLine("").Append(@"        ELSE FSOURCEFIELD END ) FSOURCEFIELD,");
            sbTargetCase.AppendLine("").Append(@"        ELSE FTARGETFIELD END ) FTARGETFIELD,");

            StringBuilder whereSql = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("INSERT INTO t_BF_InstanceAmountHis(FDetailId, FRouteId, FSourceField, FTargetField, FAmount, FCreateTime, FBackUpTime) ");
            sbSql.AppendLine("SELECT FDetailId, FRouteId, ");
            sbSql.AppendLine(sbSourceCase.ToString());
            sbSql.AppendLine(sbTargetCase.ToString());
            sbSql.AppendLine("       FAmount, FCreateTime, @CurrentTime AS FBackUpTime  ");
            sbSql.AppendLine("  FROM t_BF_InstanceAmount ");
            // Amount rows are tied to entries by FRouteId, so the window is followed from master
            // to instance to entry to route.
            whereSql.AppendLine(" WHERE FRouteId IN ");
            whereSql.AppendFormat("       (SELECT TEntry.FRouteId FROM {0} TMaster ", tmpTableMasterIds).AppendLine();
            whereSql.AppendLine("         INNER JOIN t_BF_Instance TInst ON (TInst.FMasterId = TMaster.FInstanceId) ");
            whereSql.AppendLine("         INNER JOIN t_BF_InstanceEntry TEntry ON (TEntry.FInstanceId = TInst.FInstanceId) ");
            whereSql.AppendLine("         WHERE TMaster.FID >= @BeginIndex AND TMaster.FID <= @EndIndex ");
            whereSql.AppendLine("        )");
            sbSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
            lstParams.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

            // 数据备份后删除当前表数据
            StringBuilder deleteSql = new StringBuilder();
            deleteSql.AppendLine("DELETE FROM t_BF_InstanceAmount ");
            deleteSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams2 = new List<SqlParam>();
            lstParams2.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams2.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(deleteSql.ToString(), lstParams2));
        }

        /// <summary>
        /// 把实例关联关系从临时表移入备份表
        /// </summary>
        /// <param name="tmpTableMasterIds">临时表</param>
        /// <param name="beginIndex">开始索引</param>
        /// <param name="endIndex">结束索引</param>
        private void MoveAmountToBack(string tmpTableMasterIds, int beginIndex, int endIndex, ref List<SqlObject> sqlObjs)
        {
            // Copies history amounts unchanged, so backup amounts keep the letter encoding that
            // the read and restore paths decode.
            StringBuilder whereSql = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();

            sbSql.AppendLine("INSERT INTO t_BF_InstAmountBackUp(FDetailId, FRouteId, FSourceField, FTargetField, FAmount, FCreateTime, FBackUpTime) ");
            sbSql.AppendLine("SELECT FDetailId, FRouteId, FSourceField, FTargetField, FAmount, FCreateTime, @CurrentTime AS FBackUpTime  ");
            sbSql.AppendLine("  FROM t_BF_InstanceAmountHis ");
            whereSql.AppendLine(" WHERE FRouteId IN ");
            whereSql.AppendFormat("       (SELECT TEntry.FRouteId FROM {0} tMaster ", tmpTableMasterIds).AppendLine("");
            whereSql.AppendLine("         INNER JOIN t_BF_InstanceHis instHis on instHis.FMasterId = tMaster.FInstanceId ");
            whereSql.AppendLine("         INNER JOIN t_BF_InstanceEntryHis TEntry ON (TEntry.FInstanceId = instHis.FInstanceId) ");
            whereSql.AppendLine("         WHERE tMaster.FID >= @BeginIndex AND tMaster.FID <= @EndIndex ");
            whereSql.AppendLine("       ) ");
            sbSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
            lstParams.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

            // 数据备份后删除当前表数据
            string deleteSql = $"DELETE FROM t_BF_InstanceAmountHis {whereSql.ToString()} ";
            List<SqlParam> lstParams2 = new List<SqlParam>();
            lstParams2.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams2.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlObjs.Add(new SqlObject(deleteSql, lstParams2));
        }

        /// <summary>
        /// 生成读取与删除备份实例关联关系的SQL
        /// </summary>
        /// <param name="tmpTableInstIds">临时表</param>
        /// <param name="beginIndex">开始索引</param>
        /// <param name="endIndex">结束索引</param>
        private void MoveAmountToFile(string tmpTableInstIds, int beginIndex, int endIndex,
                                        out SqlObject sqlReadData, out SqlObject sqlDelBck)
        {
            // 1.先读取数据
            StringBuilder whereSql = new StringBuilder();
            // Builds the read and delete pair for the backup amounts of the batch, found through
            // backup instances and entries. Field values stay letter-encoded inside the archive
            // files as well.
            StringBuilder sbSql = new StringBuilder();

            sbSql.AppendLine("SELECT FDetailId, FRouteId, FSourceField, FTargetField, FAmount, FCreateTime ");
            sbSql.AppendLine("  FROM t_BF_InstAmountBackUp ");
            whereSql.AppendLine(" WHERE FRouteId IN ");
            whereSql.AppendFormat("  (SELECT TEntry.FRouteId FROM {0} tMaster ", tmpTableInstIds).AppendLine("");
            whereSql.AppendLine("     INNER JOIN t_BF_InstBackUp tInst ON (tInst.FMasterId = tMaster.FInstanceId) ");
            whereSql.AppendLine("     INNER JOIN t_BF_InstEntryBackUp TEntry ON (TEntry.FInstanceId = tInst.FInstanceId) ");
            whereSql.AppendLine("      WHERE tMaster.FID >= @BeginIndex AND tMaster.FID <= @EndIndex  )");
            sbSql.AppendLine(whereSql.ToString());
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlReadData = new SqlObject(sbSql.ToString(), lstParams);

            // 2.数据备份后删除当前表数据
            string deleteSql = $"DELETE FROM t_BF_InstAmountBackUp {whereSql.ToString()} ";
            List<SqlParam> lstParams2 = new List<SqlParam>();
            lstParams2.Add(new SqlParam("@BeginIndex", KDDbType.Int32, beginIndex));
            lstParams2.Add(new SqlParam("@EndIndex", KDDbType.Int32, endIndex));
            sqlDelBck = new SqlObject(deleteSql, lstParams2);
        }

        #endregion

        #region 备份快照

        /// <summary>
        /// 快照由当前表向历史表的移动
        /// </summary>
        private void MoveSnapToHis()
        {
            // 1.1.备份日期控制
            DateTime currSystemTime = this._currSystemTime.AddMonths(-this._monthToHis);

            // 1.2.查询符合备份的快照id
            String strSql = $"SELECT TOP {BatchCountInfo.SnapTopCount} FCId FROM t_BF_InstanceSnap WHERE FFVersion !='1' AND FModifyTime < @NeedToHisTime ";
            // Only snapshots whose FFVersion is not '1' and whose FModifyTime is older than
            // _monthToHis months are taken, at most SnapTopCount per run.
            HashSet<string> cids = new HashSet<string>();
            using (var reader = DBUtils.ExecuteReader(this.Context, strSql, new SqlParam("NeedToHisTime", KDDbType.DateTime, currSystemTime), true))
            {
                while (reader.Read())
                {
                    string fcid = reader.GetString(0);
                    cids.Add(fcid);
                }
                reader.Close();
            }

            // 1.4.移动数据
            int batch = 0;
            int batchCount = BatchCountInfo.SnapBatchCount;
            HashSet<string> batchCids = GetBatchIds(cids, batchCount, batch);
            // GetBatchIds slices the set into SnapBatchCount-sized pieces. The loop stops when a
            // slice is empty or SnapMaxBatch batches have run, and leaves the rest for a later
            // run.
            while (batchCids.Count > 0 && batch < BatchCountInfo.SnapMaxBatch)
            {
                // 1.4.1.包含两个SQL语句插入与删除
                List<SqlObject> sqlObjs = new List<SqlObject>();
                StringBuilder whereSql = new StringBuilder();
                var sqlCardChoose = StringUtils.GetSqlWithCardinality(batchCids.Distinct().Count(), "@FCID", 2);
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("INSERT INTO t_BF_InstanceSnapHis(FCID, FXMLBody, FFVersion, FZipType, FCreateTime, FModifyTime, FBackUpTime) ");
                // Rows arrive in history marked as NoZip, so CompressSnaps can find them later.
                sbSql.AppendFormat("SELECT FCID, FXMLBody, FFVersion, '{0}' AS FZipType, FCreateTime, FModifyTime, @CurrentTime AS FBackUpTime ", ((int)ZipType.NoZip).ToString());
                sbSql.AppendLine("  FROM t_BF_InstanceSnap ");
                whereSql.AppendLine($" WHERE FCId IN {sqlCardChoose}");
                sbSql.AppendLine(whereSql.ToString());
                List<SqlParam> lstParams = new List<SqlParam>();
                lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
                lstParams.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

                // 1.4.1.数据备份后删除当前表数据
                string deleteSql = $"DELETE FROM t_BF_InstanceSnap {whereSql.ToString()} ";
                sqlObjs.Add(new SqlObject(deleteSql, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));

                // The insert and delete for each batch commit together.
                using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    DBUtils.ExecuteBatch(this.Context, sqlObjs);
                    scope.Complete();
                }

                // 2.进入下一批处理
                batch++;
                batchCids = GetBatchIds(cids, batchCount, batch);
            }
        }

        /// <summary>
        /// 快照由历史表向备份表的移动
        /// </summary>
        private void MoveSnapToBack()
        {
            // 1.1.备份日期控制
            DateTime currSystemTime = this._currSystemTime.AddMonths(-this._monthToBK);

            // 1.2.查询符合备份的快照id
            String strSql = $"SELECT TOP {BatchCountInfo.SnapTopCount} FCId FROM t_BF_InstanceSnapHis WHERE FFVersion !='1' AND FBackUpTime < @NeedToBackTime ";
            // Takes history snapshots older than _monthToBK months by FBackUpTime, again excluding
            // FFVersion '1'.
            HashSet<string> cids = new HashSet<string>();
            using (var reader = DBUtils.ExecuteReader(this.Context, strSql, new SqlParam("NeedToBackTime", KDDbType.DateTime, currSystemTime), true))
            {
                while (reader.Read())
                {
                    string fcid = reader.GetString(0);
                    cids.Add(fcid);
                }
                reader.Close();
            }

            // 1.4.移动数据
            int batch = 0;
            int batchCount = BatchCountInfo.SnapBatchCount;
            HashSet<string> batchCids = GetBatchIds(cids, batchCount, batch);
            while (batchCids.Count > 0 && batch < BatchCountInfo.SnapMaxBatch)
            {
                // 1.4.1.包含两个SQL语句插入与删除
                List<SqlObject> sqlObjs = new List<SqlObject>();
                StringBuilder whereSql = new StringBuilder();
                var sqlCardChoose = StringUtils.GetSqlWithCardinality(batchCids.Distinct().Count(), "@FCID", 2);
                StringBuilder sbSql = new StringBuilder();
                // FXMLZip and FZipType are copied as they are, so compressed history snapshots
                // stay compressed in backup.
                sbSql.AppendLine("INSERT INTO t_BF_SnapBackUp(FCID, FXMLBody, FFVersion, FXMLZip, FZipType, FCreateTime, FModifyTime, FBackUpTime) ");
                sbSql.AppendLine("SELECT FCID, FXMLBody, FFVersion, FXMLZip, FZipType, FCreateTime, FModifyTime, @CurrentTime AS FBackUpTime");
                sbSql.AppendLine("  FROM t_BF_InstanceSnapHis ");
                whereSql.AppendLine($" WHERE FCId IN {sqlCardChoose}");
                sbSql.AppendLine(whereSql.ToString());
                List<SqlParam> lstParams = new List<SqlParam>();
                lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
                lstParams.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

                // 1.4.1.数据备份后删除当前表数据
                string deleteSql = $"DELETE FROM t_BF_InstanceSnapHis {whereSql.ToString()} ";
                sqlObjs.Add(new SqlObject(deleteSql, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));

                using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    DBUtils.ExecuteBatch(this.Context, sqlObjs);
                    scope.Complete();
                }

                // 2.进入下一批处理
                batch++;
                batchCids = GetBatchIds(cids, batchCount, batch);
            }
        }

        /// <summary>
        /// 压缩快照
        /// </summary>
        private void CompressSnaps()
        {
            // For the history and backup snapshot tables, reads up to SnapCompressTopCount
            // uncompressed ids with FFVersion below '3', compared as strings. They are then
            // compressed batch by batch through the ORM data manager.
            IDbDriver dbDriver = new OLEDbDriver(this.Context);
            List<string> tbNames = new List<string> { "t_BF_InstanceSnapHis", "t_BF_SnapBackUp" };
            foreach (string tableName in tbNames)
            {
                // 1.找到当前未压缩的，需要压缩的快照
                string strSql = $"SELECT TOP {BatchCountInfo.SnapCompressTopCount} FCId FROM {tableName} WHERE FFVersion < '3' AND FZipType = @FZipType ";
                // ZipType is stored as the enum value's digit text, so NoZip is compared as '0'.
                SqlParam sqlParam = new SqlParam("@FZipType", KDDbType.AnsiStringFixedLength, ((int)ZipType.NoZip).ToString());
                HashSet<string> cids = new HashSet<string>();
                using (IDataReader reader = DBUtils.ExecuteReader(this.Context, strSql, sqlParam))
                {
                    while (reader.Read())
                    {
                        string cid = reader.GetString(0);
                        if (!cids.Contains(cid))
                        {
                            cids.Add(cid);
                        }
                    }
                    reader.Close();
                }

                // A table with nothing to compress is skipped without creating a data manager.
                if (cids.Count == 0)
                {
                    continue;
                }

                // 2.处理快照
                HisSnapshotType hisSnapshotType = new HisSnapshotType(tableName);
                // The data manager for this table's snapshot type reads and saves whole snapshot
                // objects by id.
                IDataManager DataManager = DataManagerUtils.GetDataManager(hisSnapshotType, dbDriver, null);

                // 1.4.处理快照的压缩
                int batch = 0;
                int batchCount = BatchCountInfo.SnapCompressBatchCount;
                HashSet<string> batchCids = GetBatchIds(cids, batchCount, batch);
                while (batchCids.Count > 0 && batch < BatchCountInfo.SnapCompressMaxBatch)
                {
                    // Each batch is read, changed in memory and saved back. There is no explicit
                    // transaction here, so each Save stands on its own.
                    DynamicObject[] snapshots = DataManagerUtils.ToArray<DynamicObject>(DataManager.Read(batchCids, null));
                    this.CompressSnaps(hisSnapshotType, snapshots);
                    DataManager.Save(snapshots, null, null);
                    // 2.进入下一批处理
                    batch++;
                    batchCids = GetBatchIds(cids, batchCount, batch);
                }
            }
        }

        /// <summary>
        /// 压缩快照
        /// </summary>
        /// <param name="dtSnap">快照类型</param>
        /// <param name="snapshots">批次中的快照</param>
        private void CompressSnaps(HisSnapshotType dtSnap, IEnumerable<DynamicObject> snapshots)
        {
            foreach (var item in snapshots)
            {
                // Skips version '3' snapshots, already compressed ones and those with an empty
                // body. For the rest, the XML body is compressed with MSGZipWrapper into FXMLZip,
                // FZipType becomes '1' and FXMLBody is cleared, so a compressed row keeps its
                // content only in FXMLZip.
                string fVersion = dtSnap.FVersionProperty.GetValue<string>(item);
                // 3.0之后的快照不再压缩（跳过）
                if (fVersion == "3")
                {
                    continue;
                }

                string fZipType = dtSnap.ZipTypeProperty.GetValue<string>(item);
                if (fZipType != ((int)ZipType.NoZip).ToString())
                {
                    continue;
                }
                string xmlBody = dtSnap.XmlBodyProperty.GetValue<string>(item);
                if (string.IsNullOrWhiteSpace(xmlBody))
                {
                    continue;
                }

                string xmlZip = MSGZipWrapper.Compress(xmlBody);
                dtSnap.XmlZipProperty.SetValue(item, xmlZip);
                dtSnap.ZipTypeProperty.SetValue(item, ((int)ZipType.MSGZip).ToString());
                dtSnap.XmlBodyProperty.SetValue(item, null);
            }
        }

        /// <summary>
        /// 解压快照
        /// </summary>
        /// <param name="cids">待解压的快照</param>
        private void DecompressSnaps(IEnumerable<string> cids)
        {
            // Restores XML bodies in the history and backup tables for the given ids, so
            // MoveSnapToCurrTable can copy FXMLBody back. Null or empty input does nothing.
            if (cids == null || cids.Count() == 0)
            {
                return;
            }
            List<string> tbNames = new List<string> { "t_BF_InstanceSnapHis", "t_BF_SnapBackUp" };
            IDbDriver dbDriver = new OLEDbDriver(this.Context);


            // 1.4.处理快照的解压（每批30条）
            int batchCount = 30;
            // The number of batches is the ceiling of the id count divided by 30. For 61 ids, 61 %
            // 30 is 1, so 61 / 30 + 1 gives 3 batches of 30, 30 and 1.
            int totalBatch = cids.Count() % batchCount == 0 ? (cids.Count() / batchCount) : (cids.Count() / batchCount + 1);
            // Both tables are processed with every batch, since a snapshot may sit in either one.
            foreach (string tableName in tbNames)
            {
                HisSnapshotType hisSnapshotType = new HisSnapshotType(tableName);
                IDataManager DataManager = DataManagerUtils.GetDataManager(hisSnapshotType, dbDriver, null);

                int batch = 0;
                HashSet<string> batchCids = GetBatchIds(cids, batchCount, batch);
                while (batchCids.Count > 0 && batch < totalBatch)
                {
                    DynamicObject[] snapshots = DataManagerUtils.ToArray<DynamicObject>(DataManager.Read(batchCids, null));
                    this.DecompressSnaps(hisSnapshotType, snapshots);
                    DataManager.Save(snapshots, null, null);
                    // 2.进入下一批处理
                    batch++;
                    batchCids = GetBatchIds(cids, batchCount, batch);
                }
            }
        }

        /// <summary>
        /// 解压快照
        /// </summary>
        /// <param name="dtSnap">快照类型</param>
        /// <param name="snapshots">批次中的快照</param>
        private void DecompressSnaps(HisSnapshotType dtSnap, IEnumerable<DynamicObject> snapshots)
        {
            foreach (var item in snapshots)
            {
                // Uncompressed rows are left as they are. Otherwise the body is restored from
                // FXMLZip, the type is set back to NoZip and FXMLZip is cleared, which reverses
                // CompressSnaps.
                string fZipType = dtSnap.ZipTypeProperty.GetValue<string>(item);
                if (fZipType == ((int)ZipType.NoZip).ToString())
                {
                    continue;
                }

                string xmlZip = dtSnap.XmlZipProperty.GetValue<string>(item);
                string xmlBody = MSGZipWrapper.Decompress(xmlZip);
                // On Oracle, the UTF-8 XML declaration is removed from the decompressed text
                // before it is stored.
                if (this.Context.DatabaseType == DatabaseType.Oracle)
                {
                    xmlBody = xmlBody.Replace(@"<?xml version=""1.0"" encoding=""UTF-8""?>", "");
                }
                dtSnap.XmlBodyProperty.SetValue(item, xmlBody);
                dtSnap.ZipTypeProperty.SetValue(item, ((int)ZipType.NoZip).ToString());
                dtSnap.XmlZipProperty.SetValue(item, null);
            }
        }

        #endregion

        #region 压缩、解压实例数据

        /// <summary>
        /// 压缩流程实例追溯数据
        /// </summary>
        private void CompressBFData()
        {
            // 1.创建实例临时表
            var sTmpTableMasterIds = string.Empty;
            try
            {
                // Masters chosen by InsertInstanceIdsNeedToFile are archived in windows of
                // InstCompressBatchCount masters. Each window becomes one archive file.
                sTmpTableMasterIds = this.CreateMasterIdTmpTable();
                // 1.2.读取需要归档的主表Id
                this.InsertInstanceIdsNeedToFile(sTmpTableMasterIds);

                // 1.3.初始化批次
                int batch = 0;
                int batchCount = BatchCountInfo.InstCompressBatchCount;
                int minGridRowNumber = batch * batchCount + 1;
                int maxGridRowNumber = (batch + 1) * batchCount;
                string strExecSql = $"SELECT Count(FInstanceId) FROM {sTmpTableMasterIds} WHERE FID >= @BeginIndex AND FID <= @EndIndex ";
                int rsCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0,
                                                                    new SqlParam("@BeginIndex", KDDbType.Int32, minGridRowNumber),
                                                                    new SqlParam("@EndIndex", KDDbType.Int32, maxGridRowNumber));

                // 1.4.准备XML序列化器
                DcxmlSerializer dcxmlSerializer = CreateSerializer();
                // The serializer, builder, sequence reader and both data managers are created once
                // and reused for every window.
                BFDataSetHelper builder = new BFDataSetHelper();

                // 1.5.创建ORM操作数据库
                ArchiveFileType dtFiles = new ArchiveFileType(_archiveFileTable);
                ArchiveLogType dtArchiveLog = new ArchiveLogType(_archiveLogTable);
                SequenceReader seqReader = new SequenceReader(this.Context);
                IDbDriver dbDriver = new OLEDbDriver(this.Context);
                IDataManager dataMgrFiles = DataManagerUtils.GetDataManager(dtFiles, dbDriver, null);
                IDataManager dataMgrArchiveLogs = DataManagerUtils.GetDataManager(dtArchiveLog, dbDriver, null);

                // The loop needs a full window (rsCount >= batchCount), so a final partial window
                // stays in the backup tables until more masters qualify. With a batch count of 100
                // and 250 masters, FID 1-100 and 101-200 are archived and 201-250 remain.
                // InstCompressMaxBatch also caps the number of windows.
                while (rsCount >= batchCount && batch < BatchCountInfo.InstCompressMaxBatch)
                {
                    // 1.6.开始归档，准备归档数据
                    // *读取备份实例主表数据*
                    this.MoveInstToFile(sTmpTableMasterIds, minGridRowNumber, maxGridRowNumber,
                                        out SqlObject instReadData, out SqlObject sqlDelBckMaster);
                    // *读取备份实例表体数据*
                    this.MoveEntryToFile(sTmpTableMasterIds, minGridRowNumber, maxGridRowNumber,
                                        out SqlObject entryReadData, out SqlObject sqlDelBckEntry);
                    // *读取备份实例关联数据*
                    this.MoveAmountToFile(sTmpTableMasterIds, minGridRowNumber, maxGridRowNumber,
                                         out SqlObject amountReadData, out SqlObject sqlDelBckAmount);

                    // 1.6.2.构建归档数据集
                    Dictionary<long, HashSet<long>> dicTTblIdAndIds = new Dictionary<long, HashSet<long>>();
                    // The builder runs the three SELECTs and fills dicTTblIdAndIds.
                    // BuildArchiveLogObjs turns that dictionary into log rows, which let later
                    // lookups find this file by target table id and row id.
                    BFDataSet dataSet = builder.BuildDataSet(this.Context, instReadData, entryReadData, amountReadData, ref dicTTblIdAndIds);

                    // 1.6.3.1.把归档数据序列化并压缩
                    string xmlString = dcxmlSerializer.SerializeToString(dataSet, null);
                    string compressed = MSGZipWrapper.Compress(xmlString);
                    DynamicObject file = new DynamicObject(dtFiles);
                    // One sequence value per file, taken from the archive file table's sequence
                    // before the transaction starts.
                    IEnumerable<long> archiveIds = seqReader.GetSequence<long>(_archiveFileTable, 1);
                    dtFiles.FileIdProperty.SetValueFast(file, archiveIds.ElementAt(0));
                    dtFiles.FileContextProperty.SetValueFast(file, compressed);
                    dtFiles.ZipTypeProperty.SetValueFast(file, ((int)ZipType.MSGZip).ToString());
                    dtFiles.CreateTimeProperty.SetValueFast(file, this._currSystemTime);
                    // One log row per archived target row, all pointing at the new file id and
                    // stamped with the captured time.
                    List<DynamicObject> lstLogs = this.BuildArchiveLogObjs(dtArchiveLog, archiveIds.ElementAt(0), dicTTblIdAndIds);

                    // 1.6.4.保存文件与日志，并删除备份数据
                    using (var scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                    {
                        // 1.6.3.2.保存归档文件
                        dataMgrFiles.Save(file, null, null);
                        // Log rows are saved with bulk copy, in batches of 4000 rows.
                        OperateOption option = OperateOption.Create();
                        // 批量处理X行
                        option.SetVariableValue("BatchSize", 4000);
                        option.SetVariableValue("BulkCopy", true);
                        // 1.6.3.3.保存归档日志
                        seqReader.AutoSetPrimaryKey(lstLogs, dtArchiveLog);
                        dataMgrArchiveLogs.Save(lstLogs, null, option);

                        // 1.6.4.1.删除已归档的备份数据
                        DBUtils.Execute(this.Context, sqlDelBckAmount.Sql, sqlDelBckAmount.Param);
                        // Entries are deleted after amounts and before masters, because both the
                        // amount delete and the entry delete find their rows through
                        // t_BF_InstBackUp.
                        DBUtils.Execute(this.Context, sqlDelBckEntry.Sql, sqlDelBckEntry.Param);
                        DBUtils.Execute(this.Context, sqlDelBckMaster.Sql, sqlDelBckMaster.Param);

                        // The file, its log rows and the backup deletes commit together, so backup
                        // rows disappear only when their archive file exists.
                        scope.Complete();
                    }

                    // 1.7.进入下一批处理
                    batch++;
                    minGridRowNumber = batch * batchCount + 1;
                    maxGridRowNumber = (batch + 1) * batchCount;
                    rsCount = DBUtils.ExecuteScalar<int>(this.Context, strExecSql, 0,
                                                                       new SqlParam("@BeginIndex", KDDbType.Int32, minGridRowNumber),
                                                                       new SqlParam("@EndIndex", KDDbType.Int32, maxGridRowNumber));
                }
            }
            finally
            {
                // 删除主表临时表
                if (sTmpTableMasterIds.Length > 0)
                {
                    // The non-session temp table is dropped in finally, even when a window throws.
                    HashSet<string> tabNames = new HashSet<string> { sTmpTableMasterIds };
                    TemporaryTableUtil.DropTable(this.Context, tabNames);
                }
            }
        }

        /// <summary>
        /// 解压流程实例数据
        /// </summary>
        /// <param name="fileIds">归档文件编码</param>
        private List<DataTable> DecompressBFData(HashSet<long> fileIds)
        {
            // 1.准备XML序列化器
            DcxmlSerializer dcxmlSerializer = CreateSerializer();
            // Reads the archive files by id, decompresses each one, deserializes the BFDataSet and
            // turns it into DataTables. A file whose decompressed text is blank is skipped.
            BFDataSetHelper builder = new BFDataSetHelper();

            // 2.创建ORM读取数据库
            ArchiveFileType dtFiles = new ArchiveFileType(_archiveFileTable);
            IDbDriver dbDriver = new OLEDbDriver(this.Context);
            IDataManager dataMgrFiles = DataManagerUtils.GetDataManager(dtFiles, dbDriver, null);

            // 3.解压归档文件，构建DataTable并返回
            List<DataTable> lstDt = new List<DataTable>();
            System.Collections.IEnumerable lstFile = dataMgrFiles.Read(fileIds, null);
            foreach (object item in lstFile)
            {
                DynamicObject file = item as DynamicObject;
                string fileContext = Convert.ToString(dtFiles.FileContextProperty.GetValueFast(file));
                string uncompressed = MSGZipWrapper.Decompress(fileContext);
                if (string.IsNullOrWhiteSpace(uncompressed))
                {
                    continue;
                }
                using (StringReader sr = new StringReader(uncompressed))
                using (XmlTextReader reader = new XmlTextReader(sr))
                {
                    // External resources and DTDs are not processed while the archive XML is
                    // parsed.
                    reader.XmlResolver = null;
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    BFDataSet dataSet_read = dcxmlSerializer.Deserialize(reader, null) as BFDataSet;
                    // Tables from all files go into one list, so the same table name can appear
                    // once per file.
                    lstDt.AddRange(builder.BuildDataTables(dataSet_read));
                }
            }
            return lstDt;
        }

        /// <summary>
        /// 把实例归档文件移到备份表
        /// 
        /// 涉及读写"T_BF_InstBackUp", " T_BF_InstEntryBackUp", "T_BF_InstAmountBackUp","T_BF_ArchiveFiles", "t_BF_InstArchiveLog"
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="entityIds">单据Id</param>
        /// <param name="fileIds">文件Id，为null时由表名与单据Id查找</param>
        private void MoveArchiveFileToBack(string tableName, IEnumerable<long> entityIds,
                                            HashSet<long> fileIds = null)
        {
            // 1.读取需要反序列化的归档文件
            if (fileIds == null)
            {
                // Without explicit ids, the files are found through the archive log by table and
                // row ids. If none are found, the method ends.
                fileIds = this.ReadArchiveFiles(tableName, entityIds);
                if (fileIds.Count == 0)
                {
                    return;
                }
            }

            using (var scope = new SessionScope())
            {
                string tmpTableInst = this.CreateInstBackUpTmpTable();
                string tmpTableEntry = this.CreateInstEntryBackUpTmpTable();
                string tmpTableAmount = this.CreateInstAmountBackUpTmpTable();
                // The files are first unpacked into session temp tables and then copied into the
                // backup tables with FBackUpTime set to the captured time. That stamp restarts the
                // _monthToFile wait before these rows can be archived again.
                this.MoveArchiveFileToTmpTable(fileIds, tmpTableInst, tmpTableEntry, tmpTableAmount);

                // 2.把归档文件数据写入备份表的SQL包
                List<SqlObject> sqlObjs = new List<SqlObject>();
                // sqlobj1.执行流程实例备份
                StringBuilder sbInstSql = new StringBuilder();
                sbInstSql.AppendLine("INSERT INTO t_BF_InstBackUp(FInstanceId, FFlowId, FSourceId, FMasterId, FStatus, FStartTime, FBackUpTime) ");
                sbInstSql.AppendLine("SELECT FInstanceId, FFlowId, FSourceId, FMasterId, FStatus, FStartTime, @CurrentTime AS FBackUpTime  ");
                sbInstSql.AppendFormat("  FROM  {0} ", tmpTableInst).AppendLine();
                sqlObjs.Add(new SqlObject(sbInstSql.ToString(), new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime)));

                // sqlobj2.执行流程实例执行表备份
                StringBuilder sbInstEntrySql = new StringBuilder();
                sbInstEntrySql.AppendLine("INSERT INTO t_BF_InstEntryBackUp(FRouteId, FInstanceId, FLineId, FSTableId, FSId, FTTableId, FTId, FFirstNode, FCreateTime, FIsBreak, FBackUpTime) ");
                sbInstEntrySql.AppendLine("SELECT FRouteId, FInstanceId, FLineId, FSTableId, FSId, FTTableId, FTId, FFirstNode, FCreateTime, FIsBreak, @CurrentTime AS FBackUpTime  ");
                sbInstEntrySql.AppendFormat("  FROM {0} ", tmpTableEntry).AppendLine();
                sqlObjs.Add(new SqlObject(sbInstEntrySql.ToString(), new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime)));

                // sqlobj3.执明细备份
                StringBuilder sbInstAmountSql = new StringBuilder();
                sbInstAmountSql.AppendLine("INSERT INTO t_BF_InstAmountBackUp(FDetailId, FRouteId, FSourceField, FTargetField, FAmount, FCreateTime, FBackUpTime) ");
                sbInstAmountSql.AppendLine("SELECT FDetailId, FRouteId, FSourceField, FTargetField, FAmount, FCreateTime, @CurrentTime AS FBackUpTime  ");
                sbInstAmountSql.AppendFormat("  FROM {0} ", tmpTableAmount).AppendLine();
                sqlObjs.Add(new SqlObject(sbInstAmountSql.ToString(), new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime)));

                // sqlobj4.删除归档文件
                var sqlCardChoose = StringUtils.GetSqlWithCardinality(fileIds.Distinct().Count(), "@FileIds", 1);

                // File and log rows for the same ids are deleted in the same batch, after the
                // three inserts, so the data is in backup before its archive disappears.
                StringBuilder sbDelArchiveFile = new StringBuilder();
                sbDelArchiveFile.AppendFormat("DELETE FROM {0} ", _archiveFileTable).AppendLine();
                sbDelArchiveFile.AppendLine(" WHERE FFileId IN  " + sqlCardChoose);
                sqlObjs.Add(new SqlObject(sbDelArchiveFile.ToString(), new SqlParam("@FileIds", KDDbType.udt_inttable, fileIds.ToArray())));

                // sqlobj5.删除归档日志
                StringBuilder sbDelArchiveLog = new StringBuilder();
                sbDelArchiveLog.AppendFormat("DELETE FROM {0} ", _archiveLogTable).AppendLine();
                sbDelArchiveLog.AppendLine(" WHERE FFileId IN  " + sqlCardChoose);
                sqlObjs.Add(new SqlObject(sbDelArchiveLog.ToString(), new SqlParam("@FileIds", KDDbType.udt_inttable, fileIds.ToArray())));

                using (KDTransactionScope batchScope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    // 数据备份完成后再删除归档文件
                    DBUtils.ExecuteBatch(this.Context, sqlObjs);
                    batchScope.Complete();
                }

                // 3.删除临时表
                DBUtils.DropSessionTemplateTable(this.Context, tmpTableInst);
                DBUtils.DropSessionTemplateTable(this.Context, tmpTableEntry);
                DBUtils.DropSessionTemplateTable(this.Context, tmpTableAmount);
            }
        }

        /// <summary>
        /// 把归档文件移动到临时表
        /// </summary>
        /// <param name="fileIds">归档文件ID</param>
        /// <param name="tmpTableInst">实例临时表</param>
        /// <param name="tmpTableEntry">实例体临时表</param>
        /// <param name="tmpTableAmount">实例关联关系临时表</param>
        private void MoveArchiveFileToTmpTable(HashSet<long> fileIds, string tmpTableInst,
                                                string tmpTableEntry, string tmpTableAmount)
        {
            // 解压归档数据到临时表
            List<DataTable> lstDt = this.DecompressBFData(fileIds);
            // Each unpacked table is renamed to its matching temp table and bulk inserted, and
            // tables with other names are skipped. An empty name for one kind, as GetSTableTuple
            // passes for instances and amounts, skips that kind because the empty name fails the
            // whitespace check.
            foreach (DataTable dtItem in lstDt)
            {
                if (StringUtils.EqualsIgnoreCase(dtItem.TableName, "t_BF_InstBackUp"))
                {
                    dtItem.TableName = tmpTableInst;
                }
                else if (StringUtils.EqualsIgnoreCase(dtItem.TableName, "t_BF_InstEntryBackUp"))
                {
                    dtItem.TableName = tmpTableEntry;
                }
                else if (StringUtils.EqualsIgnoreCase(dtItem.TableName, "t_BF_InstAmountBackUp"))
                {
                    dtItem.TableName = tmpTableAmount;
                }
                else
                {
                    continue;
                }
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dtItem.TableName))
                {
                    DBUtils.BulkInserts(this.Context, dtItem);
                }
            }
        }

        /// <summary>
        /// 生成数据集序列化实体
        /// </summary>
        /// <returns>DCXML序列化表现</returns>
        private static DcxmlSerializer CreateSerializer()
        {
            // Writing in CompressBFData and reading in DecompressBFData both use a serializer
            // built on BFDataSetBinder, so both sides use the same binder.
            DcxmlBinder binder = new BFDataSetBinder();
            DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(binder);
            return dcxmlSerializer;
        }

        /// <summary>
        /// 把归档数据的主键插入归档日志表
        /// </summary>
        /// <param name="dtLog">日志类型</param>
        /// <param name="fileId">文件ID</param>
        /// <param name="dctTargetEntityIds">数据值</param>
        /// <returns>待插入归档表的数据包</returns>
        private List<DynamicObject> BuildArchiveLogObjs(ArchiveLogType dtLog, long fileId, Dictionary<long, HashSet<long>> dctTargetEntityIds)
        {
            // Creates one log row per target id in each target table's set. For example, {5: {100,
            // 101}, 7: {200}} yields three rows, all with the given file id and the captured time
            // as FBackUpTime.
            List<DynamicObject> lstRes = new List<DynamicObject>();
            foreach (var kvp in dctTargetEntityIds)
            {
                foreach (var id in kvp.Value)
                {
                    DynamicObject newObj = new DynamicObject(dtLog);
                    dtLog.TTableIdProperty.SetValueFast(newObj, kvp.Key);
                    dtLog.TIdProperty.SetValueFast(newObj, id);
                    dtLog.FileIdProperty.SetValueFast(newObj, fileId);
                    dtLog.BackUpTimeProperty.SetValueFast(newObj, this._currSystemTime);

                    lstRes.Add(newObj);
                }
            }
            return lstRes;
        }

        /// <summary>
        /// 读取可能存在的归档文件Id组
        /// </summary>
        /// <param name="sTableName">待检索的实体标识</param>
        /// <param name="entityIds">待检索的实体Id组</param>
        /// <returns>归档文件Id组</returns>
        private HashSet<long> ReadArchiveFiles(string sTableName, IEnumerable<long> entityIds)
        {
            // 依据实体标识，获取表设义的属性
            BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
            // Resolves the table number to its definition. An unknown table returns an empty set.
            TableDefine tableDefine = _reader.GetTableDefine(sTableName);
            if (tableDefine == null)
            {
                return new HashSet<long>();
            }
            return ReadArchiveFiles(tableDefine, entityIds);
        }

        /// <summary>
        /// 读取可能存在的归档文件Id组
        /// </summary>
        /// <param name="tableDefine">待检索的表定义</param>
        /// <param name="entityIds">待检索的实体Id组</param>
        /// <returns>归档文件Id组</returns>
        private HashSet<long> ReadArchiveFiles(TableDefine tableDefine, IEnumerable<long> entityIds)
        {
            // Joins the archive log with the distinct ids, passed as a table-valued parameter, and
            // keeps the log rows of this table's sequence. The HashSet lists each file id once,
            // even when the file archived many of the rows.
            var sqlCardChoose = StringUtils.GetSqlWithCardinality(entityIds.Distinct().Count(), "@FTIDS", 1);
            StringBuilder sbLogSql = new StringBuilder();
            sbLogSql.AppendLine("SELECT FFileId ");
            sbLogSql.AppendFormat("   FROM {0} LOG ", _archiveLogTable).AppendLine();
            sbLogSql.AppendLine(" INNER JOIN " + sqlCardChoose + " TIDS ");
            sbLogSql.AppendLine("    ON (LOG.FTId = TIDS.FID) ");
            sbLogSql.AppendLine(" WHERE FTTableId = @FTTableId ");
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@FTIDS", KDDbType.udt_inttable, entityIds.Distinct().ToArray()));
            lstParams.Add(new SqlParam("@FTTableId", KDDbType.Int64, tableDefine.Seq));

            HashSet<long> lstIds = new HashSet<long>();
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sbLogSql.ToString(), lstParams))
            {
                while (reader.Read())
                {
                    long fileId = Convert.ToInt64(reader[0]);
                    if (!lstIds.Contains(fileId))
                    {
                        lstIds.Add(fileId);
                    }
                }
                reader.Close();
            }
            return lstIds;
        }

        /// <summary>
        /// 读取可能存在的归档文件Id组
        /// </summary>
        /// <param name="tTableId">待检索的实体Id</param>
        /// <param name="tmpTableEntityIds">待检索的实体组</param>
        /// <returns>归档文件Id组</returns>
        private HashSet<long> ReadArchiveFiles(int tTableId, string tmpTableEntityIds)
        {
            // Same lookup, with the ids taken from an existing temp table whose FID column holds
            // them.
            StringBuilder sbLogSql = new StringBuilder();
            sbLogSql.AppendLine("SELECT FFileId ");
            sbLogSql.AppendFormat("   FROM {0} LOG ", _archiveLogTable).AppendLine();
            sbLogSql.AppendFormat(" INNER JOIN {0} TIDS ", tmpTableEntityIds);
            sbLogSql.AppendLine("    ON (LOG.FTId = TIDS.FID) ");
            sbLogSql.AppendLine(" WHERE FTTableId = @FTTableId ");
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(new SqlParam("@FTTableId", KDDbType.Int64, tTableId));

            HashSet<long> lstIds = new HashSet<long>();
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sbLogSql.ToString(), lstParams))
            {
                while (reader.Read())
                {
                    long fileId = Convert.ToInt64(reader[0]);
                    if (!lstIds.Contains(fileId))
                    {
                        lstIds.Add(fileId);
                    }
                }
                reader.Close();
            }
            return lstIds;
        }

        /// <summary>
        /// 读取可能存在的归档文件Id组
        /// </summary>
        /// <param name="tTableId">待检索的实体Id</param>
        /// <param name="sqlCardWithC">待检索的实体Id组</param>
        /// <param name="sqlParam">待检索的实体Id组参数</param>
        /// <returns>归档文件Id组</returns>
        private HashSet<long> ReadArchiveFiles(int tTableId, string sqlCardWithC, SqlParam sqlParam)
        {
            // Same lookup, where the caller supplies both the cardinality row source and its
            // parameter. The parameter's name must match the one used inside sqlCardWithC.
            string strSql = $" SELECT t0.FFileId FROM {_archiveLogTable} t0  INNER JOIN {sqlCardWithC} t1 ON (t0.FTId = t1.FID)  WHERE t0.FTTableId = @FTTableId";
            List<SqlParam> lstParams = new List<SqlParam>();
            lstParams.Add(sqlParam);
            lstParams.Add(new SqlParam("@FTTableId", KDDbType.Int64, tTableId));

            HashSet<long> lstIds = new HashSet<long>();
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, strSql, lstParams))
            {
                while (reader.Read())
                {
                    long fileId = Convert.ToInt64(reader[0]);
                    if (!lstIds.Contains(fileId))
                    {
                        lstIds.Add(fileId);
                    }
                }
                reader.Close();
            }
            return lstIds;
        }

        /// <summary>
        /// 把历史与备份表中指定分录的主表Id倒入主表临时表
        /// </summary>
        /// <param name="tableName">实体标识</param>
        /// <param name="entityIds">分录Id</param>
        /// <returns>实例主表临时表表名</returns>
        private string ReadMasterIdsMoveToCurr(string tableName, IEnumerable<long> entityIds)
        {
            // Session temp table of master ids whose instances have entries targeting the given
            // rows in history or backup. Both sources insert into it, so a master present in both
            // is listed twice; the IN subqueries that read it are unaffected by repeats.
            string tmpTableMasterIds = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTANCEMASTERIDS", "(FMASTERID VARCHAR(36))");
            BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
            TableDefine tbDefine = _reader.GetTableDefine(tableName);
            List<Tuple<string, string>> lstTb = new List<Tuple<string, string>>();
            lstTb.Add(new Tuple<string, string>("t_BF_InstanceHis", "t_BF_InstanceEntryHis"));
            lstTb.Add(new Tuple<string, string>("t_BF_InstBackUp", "t_BF_InstEntryBackUp"));
            foreach (var tb in lstTb)
            {
                var sqlCardChoose = StringUtils.GetSqlWithCardinality(entityIds.Distinct().Count(), "@FID", 1);
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendFormat("INSERT INTO {0}(FMASTERID) ", tmpTableMasterIds).AppendLine();
                sbSql.AppendLine("SELECT Distinct FMasterId ");
                sbSql.AppendFormat("  FROM {0} TInst ", tb.Item1).AppendLine();
                sbSql.AppendFormat(" INNER JOIN {0} TEntry ON (TInst.FInstanceId = TEntry.FInstanceId) ", tb.Item2).AppendLine();
                // History and backup entries store integer table ids, so the match uses
                // tbDefine.Seq.
                sbSql.AppendLine(" WHERE TEntry.FTTableId = @FTTableId ");
                sbSql.AppendLine("   AND TEntry.FTId IN " + sqlCardChoose);
                List<SqlParam> lstParams = new List<SqlParam>();
                lstParams.Add(new SqlParam("@FTTableId", KDDbType.Int32, tbDefine.Seq));
                lstParams.Add(new SqlParam("@FID", KDDbType.udt_inttable, entityIds.Distinct().ToArray()));
                DBUtils.Execute(this.Context, sbSql.ToString(), lstParams);
            }

            // The index on FMASTERID serves the IN subqueries and joins built by the private
            // MoveInstToCurrTable.
            DBUtils.CreateSessionTemplateTableIndex(this.Context, $"CREATE INDEX IDX_TM_BF_INSTANCEMASTERIDS ON {tmpTableMasterIds}(FMASTERID) ");
            return tmpTableMasterIds;
        }

        /// <summary>
        /// 把实例数据合并到当前表中
        /// </summary>
        /// <param name="tmpTableMasterIds">主表临时表</param>
        /// <param name="instTable">实例备份表</param>
        /// <param name="entryTable">实例执行表备份表</param>
        /// <param name="amountTable">实例执行关联关系备份表</param>
        private void MoveInstToCurrTable(string tmpTableMasterIds, string instTable, string entryTable, string amountTable,
                                         ref List<SqlObject> sqlObjs)
        {
            // 把实例数据移动到当前表（按归档反向读取）
            // sqlobj1.执行主表反向拉取
            StringBuilder sbInstSql = new StringBuilder();
            // Appends, without running, the statements that copy one source's instances, entries
            // and amounts for the selected masters into the current tables, followed by the
            // statements that delete them from that source.
            sbInstSql.AppendFormat("INSERT INTO {0}(FInstanceId, FFlowId, FSourceId, FMasterId, FStatus, FStartTime) ", "T_BF_Instance").AppendLine();
            sbInstSql.AppendLine("SELECT FInstanceId, FFlowId, FSourceId, FMasterId, FStatus, FStartTime ");
            sbInstSql.AppendFormat("  FROM {0} ", instTable).AppendLine();
            sbInstSql.AppendFormat(" WHERE FMasterId IN ( SELECT FMasterId FROM {0} ) ", tmpTableMasterIds);
            sqlObjs.Add(new SqlObject(sbInstSql.ToString(), new List<SqlParam>()));

            // sqlobj2.执行执行表反向拉取（反向注意：目标实体为0或空时不能使用内关联）
            StringBuilder sbInstEntrySql = new StringBuilder();
            sbInstEntrySql.AppendFormat("INSERT INTO {0}(FRouteId, FInstanceId, FLineId, FSTableName, FSId, FTTableName, FTId, FFirstNode, FCreateTime,FIsBreak) ", "T_BF_InstanceEntry").AppendLine();
            // Table ids are turned back into numbers through t_BF_TableDefine; a missing source
            // table becomes ' ' and a missing target stays null. FCreateTime is set to the
            // captured time, so restored entries wait another _monthToHis months before
            // InsertMasterIdsNeedToHis selects their master again.
            sbInstEntrySql.AppendLine("SELECT t0.FRouteId, t0.FInstanceId, t0.FLineId, ISNULL(t1.FTableNumber, ' ') AS FSTableName, t0.FSId, t2.FTableNumber AS FTTableName, t0.FTId, t0.FFirstNode, @CurrentTime AS FCreateTime,FIsBreak ");
            sbInstEntrySql.AppendFormat("  FROM {0} t0 ", entryTable).AppendLine();
            sbInstEntrySql.AppendFormat("  LEFT JOIN {0} t1 ON (t0.FSTableId = t1.FSeq and t1.FSeq <> 0) ", "t_BF_TableDefine").AppendLine();
            sbInstEntrySql.AppendFormat("  LEFT JOIN {0} t2 ON (t0.FTTableId = t2.FSeq and t2.FSeq <> 0) ", "t_BF_TableDefine").AppendLine();
            sbInstEntrySql.AppendLine(" WHERE t0.FInstanceId IN ");
            sbInstEntrySql.AppendFormat("       (SELECT TInst.FInstanceId FROM {0} TMaster ", tmpTableMasterIds).AppendLine();
            sbInstEntrySql.AppendFormat("         INNER JOIN {0} TInst ON (TInst.FMasterId = TMaster.FMasterId) ", instTable).AppendLine();
            sbInstEntrySql.AppendLine("        )");
            sqlObjs.Add(new SqlObject(sbInstEntrySql.ToString(), new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime)));

            // Reverses the encoding from MoveAmountToHis: a stored letter maps back to its field
            // key, so B becomes FQty. Other values pass through unchanged.
            StringBuilder whereSql = new StringBuilder();
            StringBuilder sbSql = new StringBuilder();
            whereSql.Append("       (CASE ");
            sbSql.Append("       (CASE ");
            foreach (var item in this._dctFieldKeyToLetter)
            {
                whereSql.AppendFormat(@"WHEN FSOURCEFIELD = '{0}' THEN '{1}' ", item.Value, item.Key).AppendLine("");
                sbSql.AppendFormat(@"WHEN FTARGETFIELD = '{0}' THEN '{1}' ", item.Value, item.Key).AppendLine("");
            }
            whereSql.Append(@"        ELSE FSOURCEFIELD END ) FSOURCEFIELD,");
            sbSql.Append(@"        ELSE FTARGETFIELD END ) FTARGETFIELD,");

            // sqlobj3.关联关系反向拉取（反向注意：不能用内关联）
            StringBuilder sbInstAmountSql = new StringBuilder();
            sbInstAmountSql.AppendFormat("INSERT INTO {0}(FDetailId, FRouteId, FSourceField, FTargetField, FAmount, FCreateTime) ", "T_BF_InstanceAmount").AppendLine();
            sbInstAmountSql.AppendLine("SELECT FDetailId, FRouteId, ");
            sbInstAmountSql.AppendLine(whereSql.ToString());
            sbInstAmountSql.AppendLine(sbSql.ToString());
            sbInstAmountSql.AppendLine("       FAmount, FCreateTime  ");
            sbInstAmountSql.AppendFormat("  FROM {0} ", amountTable).AppendLine();
            sbInstAmountSql.AppendLine(" WHERE FRouteId IN ");
            sbInstAmountSql.AppendFormat("       (SELECT TEntry.FRouteId FROM {0} TMaster ", tmpTableMasterIds).AppendLine();
            sbInstAmountSql.AppendFormat("         INNER JOIN {0} TInst ON (TInst.FMasterId = TMaster.FMasterId) ", instTable).AppendLine();
            sbInstAmountSql.AppendFormat("         INNER JOIN {0} TEntry ON (TEntry.FInstanceId = TInst.FInstanceId) ", entryTable).AppendLine();
            sbInstAmountSql.AppendLine("        )");
            sqlObjs.Add(new SqlObject(sbInstAmountSql.ToString(), new List<SqlParam>()));

            // sqlobj4.删除备份数据
            StringBuilder sbDelSqlAmount = new StringBuilder();
            // Deletes run amounts, entries, then instances. The amount delete finds routes through
            // this source's instances and entries, and the entry delete through its instances, so
            // instances must go last.
            sbDelSqlAmount.AppendFormat("DELETE FROM {0} ", amountTable).AppendLine();
            sbDelSqlAmount.AppendLine(" WHERE FRouteId IN ");
            sbDelSqlAmount.AppendFormat("       (SELECT TEntry.FRouteId FROM {0} TMaster ", tmpTableMasterIds).AppendLine();
            sbDelSqlAmount.AppendFormat("         INNER JOIN {0} TInst ON (TInst.FMasterId = TMaster.FMasterId) ", instTable).AppendLine();
            sbDelSqlAmount.AppendFormat("         INNER JOIN {0} TEntry ON (TEntry.FInstanceId = TInst.FInstanceId) ", entryTable).AppendLine();
            sbDelSqlAmount.AppendLine("        )");
            sqlObjs.Add(new SqlObject(sbDelSqlAmount.ToString(), new List<SqlParam>()));

            // sqlobj5.删除备份数据
            StringBuilder sbDelSqlEntry = new StringBuilder();
            sbDelSqlEntry.AppendFormat("DELETE FROM {0} ", entryTable).AppendLine();
            sbDelSqlEntry.AppendLine(" WHERE FInstanceId IN ");
            sbDelSqlEntry.AppendFormat("       (SELECT TInst.FInstanceId FROM {0} TMaster ", tmpTableMasterIds).AppendLine();
            sbDelSqlEntry.AppendFormat("         INNER JOIN {0} TInst ON (TInst.FMasterId = TMaster.FMasterId) ", instTable).AppendLine();
            sbDelSqlEntry.AppendLine("        )");
            sqlObjs.Add(new SqlObject(sbDelSqlEntry.ToString(), new List<SqlParam>()));

            // sqlobj6.删除备份数据
            string sbDelSql = $"DELETE FROM {instTable} WHERE FMasterId IN (SELECT FMasterId FROM {tmpTableMasterIds} )";
            sqlObjs.Add(new SqlObject(sbDelSql.ToString(), new List<SqlParam>()));
        }

        /// <summary>
        /// 读取需要合并的主表Id，插入临时表
        /// </summary>
        /// <param name="args">读取参数</param>
        /// <param name="tableName">主表Id临时表</param>
        /// <param name="tmpTableInstBack">实例备份表</param>
        /// <param name="tmpTableEntryBack">实例明细备份表</param>
        /// <param name="tmpTableAmountBack">实例关联关系备份表</param>
        /// <param name="dicExist">备份表是否有数据</param>
        private int ReadMasterIdsNeedMerge(ReadInstDatasWithHisArgs args, string tableName,
                                            ref string tmpTableInstBack, ref string tmpTableEntryBack,
                                            ref string tmpTableAmountBack, ref Dictionary<string, bool> dicExist)
        {
            // Returns how many master ids were inserted into tableName across all sources. It
            // returns 0 if the table definition is unknown or no ids were given.
            int resCount = 0;
            string masterIdTable = tableName;

            // 1.依据 实体标识，表ID 获取表名
            TableDefine tableDefine = null;
            BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
            if (args.SearchByFormId)
            {
                // The definition is found either by form id and entity key or by table number. The
                // resolved table number is then written back into args.
                tableDefine = _reader.GetTableDefine(args.FormId, args.EntityKey, false);
            }
            else
            {
                tableDefine = _reader.GetTableDefine(args.TableNumber);
            }
            if (tableDefine == null)
            {
                return resCount;
            }
            args.TableNumber = tableDefine.TableNumber;

            // An existing ids temp table with an FID column takes precedence. Otherwise the
            // distinct EntityIds become a table-valued @FCID parameter, and null or empty ids
            // return 0.
            bool isExistIdsTable = !string.IsNullOrWhiteSpace(args.IdsTempTableName);
            SqlParam sqlBFRefIds = null;
            string sqlCardChoose = string.Empty;
            long[] arrEntityIds;
            if (!isExistIdsTable)
            {
                if (args.EntityIds == null || args.EntityIds.Length == 0)
                {
                    return resCount;
                }
                arrEntityIds = args.EntityIds.Distinct().ToArray();
                sqlCardChoose = StringUtils.GetSqlWithCardinality(arrEntityIds.Length, "@FCID", 1);
                sqlBFRefIds = new SqlParam("@FCID", KDDbType.udt_inttable, arrEntityIds);
            }

            // 2.1.查询可能存在的归档文件
            HashSet<long> lstHisIds = new HashSet<long>();
            // Archive files that logged these rows as targets are looked up in either case.
            if (isExistIdsTable)
            {
                lstHisIds = this.ReadArchiveFiles(tableDefine.Seq, args.IdsTempTableName);
            }
            else
            {
                lstHisIds = this.ReadArchiveFiles(tableDefine.Seq, sqlCardChoose, sqlBFRefIds);
            }

            // 2.2.按表循环读取主表Id
            bool isHisTable = true;
            List<Tuple<string, string, bool>> lstTbNames = new List<Tuple<string, string, bool>>();
            lstTbNames.Add(new Tuple<string, string, bool>("t_BF_Instance", "t_BF_InstanceEntry", !isHisTable));
            lstTbNames.Add(new Tuple<string, string, bool>("t_BF_InstanceHis", "t_BF_InstanceEntryHis", isHisTable));
            lstTbNames.Add(new Tuple<string, string, bool>("t_BF_InstBackUp", "t_BF_InstEntryBackUp", isHisTable));
            // Archived data is unpacked into three session temp tables. Their names go back
            // through the ref arguments so the caller can read and drop them, and the tables are
            // added here as a fourth source.
            if (lstHisIds.Count > 0)
            {
                // 2.2.1.把归档文件批量移动到临时表
                tmpTableInstBack = this.CreateInstBackUpTmpTable();
                tmpTableEntryBack = this.CreateInstEntryBackUpTmpTable();
                tmpTableAmountBack = this.CreateInstAmountBackUpTmpTable();
                this.MoveArchiveFileToTmpTable(lstHisIds, tmpTableInstBack, tmpTableEntryBack, tmpTableAmountBack);

                // 2.2.2.归档临时表也参与匹配
                lstTbNames.Add(new Tuple<string, string, bool>(tmpTableInstBack, tmpTableEntryBack, isHisTable));
            }
            // For each source, the masters of instances whose entries target the rows are added.
            // NOT EXISTS skips masters already added, so resCount counts distinct masters.
            foreach (var tbName in lstTbNames)
            {
                List<SqlParam> parames = new List<SqlParam>();
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendFormat("INSERT INTO {0}(FMASTERID) ", masterIdTable).AppendLine();
                sbSql.AppendLine("SELECT Distinct TInst.FMasterId ");
                sbSql.AppendFormat("  FROM {0} TInst ", tbName.Item1).AppendLine();
                sbSql.AppendFormat(" INNER JOIN {0} TEntry ON (TInst.FInstanceId = TEntry.FInstanceId) ", tbName.Item2).AppendLine();

                if (isExistIdsTable)
                {
                    sbSql.AppendFormat(" INNER JOIN {0} TIds ON (TEntry.FTId = TIds.FID) ", args.IdsTempTableName).AppendLine();
                }
                else
                {
                    sbSql.AppendFormat(" INNER JOIN {0} TIds ON (TEntry.FTId = TIds.FID) ", sqlCardChoose).AppendLine();
                    parames.Add(sqlBFRefIds);
                }

                // 【Item3表示历史或备份表，按表Id匹配】
                if (tbName.Item3)
                {
                    sbSql.AppendLine(" WHERE TEntry.FTTableId = @FTTableId ");
                    parames.Add(new SqlParam("@FTTableId", KDDbType.Int32, tableDefine.Seq));
                }
                else
                {
                    sbSql.AppendLine(" WHERE TEntry.FTTableName = @FTTableName ");
                    parames.Add(new SqlParam("@FTTableName", KDDbType.AnsiString, tableDefine.TableNumber));
                }
                sbSql.AppendFormat(" AND not exists (select 1 from {0} t1 where t1.FMasterId= TInst.FmasterId ) ", masterIdTable).AppendLine();
                int insertedCount = DBUtils.Execute(this.Context, sbSql.ToString(), parames);
                resCount += insertedCount;
                // A source whose masters were all found in earlier sources inserts nothing and is
                // marked false here. The recheck below corrects that.
                dicExist[tbName.Item1] = insertedCount > 0;
            }

            // 重新检查一次是否存在
            if (resCount > 0)
            {
                // A source that added no masters may still hold instances of masters found
                // earlier. For example, a master found in t_BF_Instance may have older instances
                // in t_BF_InstanceHis. The count join marks such sources, so
                // CopyInstancesToTmpTable also reads them.
                foreach (var tbName in lstTbNames)
                {
                    if (!dicExist[tbName.Item1])
                    {
                        StringBuilder sbSql = new StringBuilder();
                        sbSql.AppendFormat($"select count(1) from {masterIdTable} t0 inner join {tbName.Item1} t1 on t0.FMasterId = t1.FMasterId");
                        int tm = DBUtils.ExecuteScalar<int>(this.Context, sbSql.ToString(), 0);
                        dicExist[tbName.Item1] = tm > 0;
                    }
                }
            }

            return resCount;
        }

        /// <summary>
        /// 读取实例数据到临时表
        /// </summary>
        /// <param name="result">读取结果（含临时表）</param>
        /// <param name="instTable">实例表</param>
        /// <param name="entryTable">实例执行表</param>
        /// <param name="amountTable">实例关联关系表</param>
        /// <param name="isHisTable">是否历史或备份表</param>
        /// <param name="args">读取参数</param>
        private void CopyInstancesToTmpTable(ReadInstDatasWithHisResult result, string instTable,
                                            string entryTable, string amountTable, bool isHisTable,
                                            ReadInstDatasWithHisArgs args)
        {
            // Copies one source's instances, entries and amounts into the result temp tables.
            // Entries join the instance temp table and amounts join the entry temp table, so the
            // three statements must run in that order.
            bool isGetEntry = args.IsGetEntry || args.IsGetAmount;
            bool isCreateInstTmp = args.IsGetInst || args.IsGetEntry || args.IsGetAmount;

            // *.1.实例备份或历史表数据向新表的复制
            StringBuilder sbInstSql = new StringBuilder();
            if (isCreateInstTmp)
            {
                sbInstSql.AppendFormat("INSERT INTO {0}(FInstanceId, FFlowId, FSourceId, FMasterId, FStatus, FStartTime) ", result.TmpTableInst).AppendLine();
                sbInstSql.AppendLine("SELECT Distinct t0.FInstanceId, t0.FFlowId, t0.FSourceId, t0.FMasterId, t0.FStatus, t0.FStartTime ");
                // The SQL comment passes the master count as an optimizer cardinality hint.
                // DISTINCT and the join on FMasterId bring in every instance of the selected
                // masters held in this source.
                sbInstSql.AppendFormat("  FROM (select /*+ cardinality(b  {0})*/FMasterId from {1} b) t1 ", result.TmpTableMasterIdsCount, result.TmpTableMasterIds).AppendLine();
                sbInstSql.AppendFormat("  INNER JOIN  {0} t0 ON t1.FMasterId =t0.FMasterId ", instTable).AppendLine();
            }

            // *.2.实例表体备份或历史表数据向新表的复制
            StringBuilder sbInstEntrySql = new StringBuilder();
            if (isGetEntry)
            {
                sbInstEntrySql.AppendFormat("INSERT INTO {0}(FRouteId, FInstanceId, FLineId, FSTableName, FSId, FTTableName, FTId, FFirstNode, FCreateTime, FIsBreak) ", result.TmpTableEntry).AppendLine();
                // History, backup and archived entries store integer table ids, which are turned
                // back into table numbers, with ' ' for an id that has no definition. Current
                // entries are copied as they are.
                if (isHisTable)
                {
                    sbInstEntrySql.AppendLine(@"SELECT t0.FRouteId, t0.FInstanceId, t0.FLineId, ISNULL(t1.FTableNumber, ' ') AS FSTableName, t0.FSId, ISNULL(t2.FTableNumber, ' ') AS FTTableName, t0.FTId, t0.FFirstNode, t0.FCreateTime, t0.FIsBreak ");
                    // Joining the instance temp table, which also holds instances from earlier
                    // sources, limits entries to instances of the selected masters.
                    sbInstEntrySql.AppendFormat("  FROM {0} t3  ", result.TmpTableInst).AppendLine();
                    sbInstEntrySql.AppendFormat("  INNER JOIN {0} t0 ON t3.FInstanceId =t0.FInstanceId ", entryTable).AppendLine();
                    sbInstEntrySql.AppendFormat("  LEFT JOIN {0} t1 ON (t0.FSTableId = t1.FSeq and t1.FSeq <> 0) ", "t_BF_TableDefine").AppendLine();
                    sbInstEntrySql.AppendFormat("  LEFT JOIN {0} t2 ON (t0.FTTableId = t2.FSeq and t2.FSeq <> 0) ", "t_BF_TableDefine").AppendLine();
                }
                else
                {
                    sbInstEntrySql.AppendLine("SELECT t0.FRouteId, t0.FInstanceId, t0.FLineId, t0.FSTableName, t0.FSId, t0.FTTableName, t0.FTId, t0.FFirstNode, t0.FCreateTime, t0.FIsBreak ");
                    sbInstEntrySql.AppendFormat(" FROM {0} t3  ", result.TmpTableInst).AppendLine();
                    sbInstEntrySql.AppendFormat(" INNER JOIN {0} t0 ON t3.FInstanceId =t0.FInstanceId  ", entryTable).AppendLine();
                }
            }

            // sqlobj3.关联关系复制
            StringBuilder sbInstAmountSql = new StringBuilder();
            if (args.IsGetAmount)
            {
                StringBuilder whereSql = new StringBuilder();
                StringBuilder sbSql = new StringBuilder();
                whereSql.Append("       (CASE ");
                sbSql.Append("       (CASE ");

                // Letters from history, backup or archive are decoded back to field keys. For a
                // current source, the full keys fall through the ELSE branches unchanged.
                foreach (var item in this._dctFieldKeyToLetter)
                {
                    whereSql.AppendFormat(@"WHEN t0.FSOURCEFIELD = '{0}' THEN '{1}' ", item.Value, item.Key).AppendLine("");
                    sbSql.AppendFormat(@"WHEN t0.FTARGETFIELD = '{0}' THEN '{1}' ", item.Value, item.Key).AppendLine("");
                }
                whereSql.Append("  ELSE t0.FSOURCEFIELD END ) FSOURCEFIELD,");
                sbSql.Append("  ELSE t0.FTARGETFIELD END ) FTARGETFIELD,");

                sbInstAmountSql.AppendFormat("INSERT INTO {0}(FDetailId, FRouteId, FSourceField, FTargetField, FAmount, FCreateTime) ", result.TmpTableAmount).AppendLine();
                sbInstAmountSql.AppendLine("SELECT t0.FDetailId, t0.FRouteId, ");
                sbInstAmountSql.AppendLine(whereSql.ToString());
                sbInstAmountSql.AppendLine(sbSql.ToString());
                sbInstAmountSql.AppendLine("       t0.FAmount, t0.FCreateTime  ");
                sbInstAmountSql.AppendFormat("  FROM {0} t1", result.TmpTableEntry).AppendLine();
                sbInstAmountSql.AppendFormat("   INNER JOIN {0} t0 ON t1.FRouteId=t0.FRouteId ", amountTable).AppendLine();
            }

            if (isCreateInstTmp)
            {
                DBUtils.Execute(this.Context, sbInstSql.ToString());
            }

            if (isGetEntry)
            {
                DBUtils.Execute(this.Context, sbInstEntrySql.ToString());
            }

            if (args.IsGetAmount)
            {
                DBUtils.Execute(this.Context, sbInstAmountSql.ToString());
            }
        }

        /// <summary>
        /// 创建主表表临时表
        /// </summary>
        /// <returns>主表临时表</returns>
        private string CreateMasterIdTmpTable()
        {
            // Creates a plain table under a generated temp name, with FID and FINSTANCEID columns.
            // Unlike the session tables, it must be dropped through TemporaryTableUtil, which the
            // batch methods do in finally.
            string tmpTableMasterIds = TemporaryTableUtil.CreateTemporaryTableName(this.Context);
            string strCreateTemp = @"Create Table " + tmpTableMasterIds + _masterIdFields;
            DBUtils.Execute(this.Context, strCreateTemp);
            return tmpTableMasterIds;
        }

        /// <summary>
        /// 创建实例临时表
        /// </summary>
        /// <returns>实例临时表</returns>
        private string CreateInstAllTmpTable()
        {
            // Session table in the text table-number layout, indexed on FInstanceId and FMasterId
            // for the joins in CopyInstancesToTmpTable.
            string tmpTableInst = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTALL", _instAllFields);
            DBUtils.CreateSessionTemplateTableIndex(this.Context, $"CREATE INDEX IDX_TM_INSTALL_ID ON {tmpTableInst}(FInstanceId) ");
            DBUtils.CreateSessionTemplateTableIndex(this.Context, $"CREATE INDEX IDX_TM_INSTALL_MASTERID ON {tmpTableInst}(FMasterId) ");
            return tmpTableInst;
        }

        /// <summary>
        /// 创建实例备份临时表
        /// </summary>
        /// <returns>实例备份临时表</returns>
        private string CreateInstBackUpTmpTable()
        {
            // Session table in the backup instance layout, which unpacked archive instances are
            // bulk inserted into. No index is created.
            string tmpTableInstBack = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTBACKUP", _instBackUpFields);
            return tmpTableInstBack;
        }

        /// <summary>
        /// 创建实体临时表
        /// </summary>
        /// <returns>实例执行表临时表</returns>
        private string CreateInstEntryAllTmpTable()
        {
            // Indexes on route, instance, source id and target id; the amount copy joins on
            // FRouteId and the entry copy inserts by FInstanceId.
            string tmpTableEntry = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTENTRYALL", _instEntryAllFields);
            DBUtils.CreateSessionTemplateTableIndex(this.Context, $"CREATE INDEX IDX_TM_BF_INSTENTRYALL_ID ON {tmpTableEntry}(FRouteId) ");
            DBUtils.CreateSessionTemplateTableIndex(this.Context, $"CREATE INDEX IDX_TM_BF_INSTENTRYALL_INST ON {tmpTableEntry}(FInstanceId) ");
            DBUtils.CreateSessionTemplateTableIndex(this.Context, $"CREATE INDEX IDX_TM_BF_INSTENTRYALL_SID ON {tmpTableEntry}(FSId) ");
            DBUtils.CreateSessionTemplateTableIndex(this.Context, $"CREATE INDEX IDX_TM_BF_INSTENTRYALL_TID ON {tmpTableEntry}(FTId) ");
            return tmpTableEntry;
        }

        /// <summary>
        /// 创建实体备份临时表
        /// </summary>
        /// <returns>实例执行表临时表</returns>
        private string CreateInstEntryBackUpTmpTable()
        {
            // Entry layout with integer table ids, the form in which entries are archived and
            // unpacked.
            string tmpTableEntryBack = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTENTRYBACKUP", _instEntryBackUpFields);
            return tmpTableEntryBack;
        }

        /// <summary>
        /// 创建实体关联关系临时表
        /// </summary>
        /// <returns>实体关联关系临时表</returns>
        private string CreateInstAmountAllTmpTable()
        {
            // Amount layout indexed on FDetailId and FRouteId. Amounts join entries by route when
            // they are copied.
            string tmpTableAmount = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTAMOUNTALL", _instAmountAllFields);
            DBUtils.CreateSessionTemplateTableIndex(this.Context, $"CREATE INDEX IDX_TM_BF_INSTAMOUNTALL_ID ON {tmpTableAmount}(FDetailId) ");
            DBUtils.CreateSessionTemplateTableIndex(this.Context, $"CREATE INDEX IDX_TM_BF_INSTAMOUNTALL_ROUTE ON {tmpTableAmount}(FRouteId) ");
            return tmpTableAmount;
        }

        /// <summary>
        /// 创建实体关联关系备份临时表
        /// </summary>
        /// <returns>实体关联关系临时表</returns>
        private string CreateInstAmountBackUpTmpTable()
        {
            string tmpTableAmountBack = DBUtils.CreateSessionTemplateTable(this.Context, "TM_BF_INSTAMOUNTBACKUP", _instAmountBackUpFields);
            return tmpTableAmountBack;
        }

        /// <summary>
        /// 读取系统参数的备份或压缩月数
        /// </summary>
        private void ReadBackUpMonths()
        {
            // Reads three month limits from the business-flow system parameters. Each non-null
            // value is normalized by CorrectArchiveMonthNum, and a null leaves the current value,
            // which starts at 2, 6 and 6.
            SystemParameterService _sysParamter = new SystemParameterService();
            object arg_toHis = _sysParamter.GetParamter(this.Context, 0, 0, "BF_SystemParameter", "FToHisMonth", 0);
            object arg_toBK = _sysParamter.GetParamter(this.Context, 0, 0, "BF_SystemParameter", "FMonthToBK", 0);
            object arg_toFile = _sysParamter.GetParamter(this.Context, 0, 0, "BF_SystemParameter", "FMonthToFile", 0);
            if (arg_toHis != null)
            {
                this._monthToHis = BusinessFlowConfig.CorrectArchiveMonthNum(Convert.ToInt32(arg_toHis));
            }
            if (arg_toBK != null)
            {
                this._monthToBK = BusinessFlowConfig.CorrectArchiveMonthNum(Convert.ToInt32(arg_toBK));
            }
            if (arg_toFile != null)
            {
                this._monthToFile = BusinessFlowConfig.CorrectArchiveMonthNum(Convert.ToInt32(arg_toFile));
            }
        }

        /// <summary>
        /// 检查实例执行表的数据量是否超过一千万条，需要进行备份
        /// </summary>
        private bool IsRequireBackUp()
        {
            // Counts every current entry row and reports true when the count is above ten million.
            string strSql = $"select count(1) as allCount from t_bf_instanceEntry";
            int staticId = DBUtils.ExecuteScalar<int>(this.Context, strSql, 0);
            return staticId > 10000000;
        }

        #endregion


        /// <summary>
        /// 插入临时表
        /// </summary>
        /// <param name="tempTable"></param>
        /// <param name="ids"></param>
        private void InsertIdsToTempTable(string tempTable, Array ids)
        {
            // Builds a one-column FID table of longs from ids, bulk inserts it into tempTable, and
            // then indexes FID under the name IDX_ followed by the table name.
            DataTable dt = new DataTable();
            DataColumn dcId = dt.Columns.Add("FID");
            dcId.DataType = typeof(long);
            dt.BeginLoadData();
            foreach (var id in ids)
            {
                dt.LoadDataRow(new object[] { id }, true);
            }
            dt.EndLoadData();
            dt.TableName = tempTable;

            DBUtils.BulkInserts(this.Context, dt);
            DBUtils.CreateSessionTemplateTableIndex(this.Context, string.Format("CREATE  INDEX IDX_{0} ON {0}(FID)", tempTable));
        }

        /// <summary>
        /// 返回批量的Ids
        /// </summary>
        /// <param name="allIds"></param>
        /// <param name="count"></param>
        /// <param name="batchIndex"></param>
        /// <returns></returns>
        private HashSet<string> GetBatchIds(IEnumerable<string> allIds, int count, int batchIndex)
        {
            // Returns the slice of allIds from position count times batchIndex through the next
            // count minus one, in enumeration order. For count 50 and batchIndex 2 that is
            // positions 100 to 149; the last slice can be shorter and any slice past the end is
            // empty. Positions are fetched with ElementAt, so the input must enumerate in the same
            // order on every call.
            int startIndex = batchIndex * count;
            int endIndex = (batchIndex + 1) * count - 1;
            HashSet<string> curIds = new HashSet<string>();
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (i >= allIds.Count())
                {
                    break;
                }
                curIds.Add(allIds.ElementAt(i));
            }
            return curIds;
        }

        /// <summary>
        /// Refreshes table statistics for the named tables on SQL Server, MySQL and PostgreSQL,
        /// using the statements that DBService generates. Other database types get nothing.
        /// </summary>
        public static void ExecuteStatistic(Context ctx, HashSet<string> tabNames)
        {
            // Returns early when Transaction.Current is set, so statistics statements are not sent
            // inside a transaction scope.
            if (System.Transactions.Transaction.Current != null)
            {
                return;
            }

            // SqlServer、MySql、PostgreSQL 执行表统计信息的更新
            if (ctx.DatabaseType == DatabaseType.MS_SQL_Server
                || ctx.DatabaseType == DatabaseType.MySql
                || ctx.DatabaseType == DatabaseType.PostgreSQL)
            {
                DBService userOp = new DBService();
                DbOptimization dbopt = userOp.GetTableOptimizationSql(ctx, tabNames, false, true, false);
                List<string> statisticsSql = dbopt.StatisticsSql;
                foreach (string sql in statisticsSql)
                {
                    DBUtils.Execute(ctx, sql);
                }
            }
        }

        #region V5.1 备份与压缩策略调整

        /// <summary>
        /// 快照及其行、规则、规则值由历史表向备份表的移动
        /// </summary>
        private void MoveSnapToBack2()
        {
            // 1.1.备份日期控制
            DateTime currSystemTime = this._currSystemTime.AddMonths(-this._monthToBK);

            // 1.2.查询符合备份的快照id
            String strSql = $"SELECT TOP {BatchCountInfo.SnapTopCount} FCId FROM t_BF_InstanceSnapHis WHERE FBackUpTime < @NeedToBackTime  ";
            // Upgrade path: history snapshots older than _monthToBK months by FBackUpTime, with no
            // FFVersion filter, move to backup together with their rows, rules and rule values.
            HashSet<string> cids = new HashSet<string>();
            using (var reader = DBUtils.ExecuteReader(this.Context, strSql, new SqlParam("NeedToBackTime", KDDbType.DateTime, currSystemTime), true))
            {
                while (reader.Read())
                {
                    string fcid = reader.GetString(0);
                    cids.Add(fcid);
                }
                reader.Close();
            }

            // 1.4.移动数据
            int batch = 0;
            int batchCount = BatchCountInfo.SnapBatchCount;
            HashSet<string> batchCids = GetBatchIds(cids, batchCount, batch);
            while (batchCids.Count > 0 && batch < BatchCountInfo.SnapMaxBatch)
            {
                // 1.4.1.快照插入与删除
                List<SqlObject> sqlObjs = new List<SqlObject>();
                StringBuilder whereSql = new StringBuilder();
                // One IN condition is reused by every statement below. Each SqlObject gets its own
                // @FCID parameter built from the same batch.
                var sqlCardChoose = StringUtils.GetSqlWithCardinality(batchCids.Distinct().Count(), "@FCID", 2);
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("INSERT INTO t_BF_SnapBackUp(FCID, FXMLBody, FXMLZip, FZipType, FCreateTime, FModifyTime, FBackUpTime, FFVersion) ");
                // FFVersion and both XML columns are copied, so the compression state carries over
                // to backup.
                sbSql.AppendLine("SELECT FCID, FXMLBody, FXMLZip, FZipType, FCreateTime, FModifyTime, @CurrentTime AS FBackUpTime, FFVersion");
                sbSql.AppendLine("  FROM t_BF_InstanceSnapHis ");
                whereSql.AppendLine(" WHERE FCId IN  " + sqlCardChoose);
                sbSql.AppendLine(whereSql.ToString());
                List<SqlParam> lstParams = new List<SqlParam>();
                lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
                lstParams.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

                // 1.4.1.数据备份后删除当前表数据
                string deleteSql = $"DELETE FROM t_BF_InstanceSnapHis {whereSql.ToString()} ";
                sqlObjs.Add(new SqlObject(deleteSql, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));

                // 1.4.2.插入备份规则值表
                StringBuilder sbsnap_r = new StringBuilder();
                // Child tables move in the order rule values, rules, rows. Each delete finds its
                // rows through the next table, which must still exist, so rows are copied and
                // deleted last.
                sbsnap_r.AppendLine($"INSERT INTO t_BF_SnapBU_RValue(FSRsId,FRulePKId, FRValue,FSTableName,FSId) ");
                sbsnap_r.AppendLine("SELECT a.FSRsId,a.FRulePKId, a.FRValue,a.FSTableName,a.FSId  ");
                sbsnap_r.AppendFormat($@"FROM T_BF_SnapHis_RValue a INNER JOIN  t_BF_SnapHis_Rule b on a.FRulePKId=b.FRulePKId 
                                     INNER JOIN  t_BF_SnapHis_Row c on b.FRowId=c.FRowId  {whereSql.ToString()} ");
                List<SqlParam> lstParams_r = new List<SqlParam>();
                lstParams_r.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sbsnap_r.ToString(), lstParams_r));
                // 1.4.2.数据备份后删除历史表数据
                string sqlDelBck_r = $@"DELETE  FROM T_BF_SnapHis_RValue  WHERE FRulePKId in
                                          (SELECT b.FRulePKId FROM t_BF_SnapHis_Rule b
                                         INNER JOIN t_BF_SnapHis_Row c on b.FRowId=c.FRowId {whereSql.ToString()} ) ";
                sqlObjs.Add(new SqlObject(sqlDelBck_r, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));

                // 1.4.3.插入备份规则表
                StringBuilder sb2 = new StringBuilder();
                sb2.AppendLine($"INSERT INTO t_BF_SnapBU_Rule(FRulePKId,FRowId,FRuleInfoId,FCurOper,FHisOper,FRValueInfos) ");
                sb2.AppendLine("SELECT a.FRulePKId,a.FRowId,a.FRuleInfoId,a.FCurOper,a.FHisOper,a.FRValueInfos ");
                sb2.AppendFormat($"FROM t_BF_SnapHis_Rule a INNER JOIN  t_BF_SnapHis_Row b on a.FRowId=b.FRowId  {whereSql.ToString()} ");
                List<SqlParam> lstParams_rule = new List<SqlParam>();
                lstParams_rule.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sb2.ToString(), lstParams_rule));
                // 1.4.3.数据备份后删除历史表数据
                string deleteSql_rule = $@"DELETE  FROM t_BF_SnapHis_Rule WHERE FRowId in 
                                         (SELECT b.FRowId FROM   t_BF_SnapHis_Row b {whereSql.ToString()} ) ";
                sqlObjs.Add(new SqlObject(deleteSql_rule, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));

                // 1.4.4.插入备份行表
                StringBuilder sb3 = new StringBuilder();
                sb3.AppendLine($"INSERT INTO t_BF_SnapBU_Row(FRowId,FCID,FBillInfoId,FSId,FTId,FAmounts) ");
                sb3.AppendLine("SELECT a.FRowId,a.FCID,a.FBillInfoId,a.FSId,a.FTId,a.FAmounts ");
                sb3.AppendFormat($"FROM t_BF_SnapHis_Row  a  {whereSql.ToString()} ");
                List<SqlParam> lstParams_row = new List<SqlParam>();
                lstParams_row.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sb3.ToString(), lstParams_row));
                // 1.4.4.数据备份后删除历史表数据
                string deleteSql_row = $"DELETE FROM t_BF_SnapHis_Row  {whereSql.ToString()} ";
                sqlObjs.Add(new SqlObject(deleteSql_row, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));

                // The snapshot, its rule values, its rules and its rows for the whole batch commit
                // together.
                using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    DBUtils.ExecuteBatch(this.Context, sqlObjs);
                    scope.Complete();
                }

                // 2.进入下一批处理
                batch++;
                batchCids = GetBatchIds(cids, batchCount, batch);
            }
        }

        /// <summary>
        /// 快照及其行、规则、规则值由当前表向历史表的移动
        /// </summary>
        private void MoveSnapToHis2()
        {
            // 1.1.备份日期控制
            DateTime currSystemTime = this._currSystemTime.AddMonths(-this._monthToHis);

            // 1.2.查询符合备份的快照id
            String strSql = $"SELECT TOP {BatchCountInfo.SnapTopCount} FCId FROM t_BF_InstanceSnap WHERE FModifyTime < @NeedToHisTime ";
            // Upgrade path from current to history: every snapshot older than _monthToHis months
            // by FModifyTime, whatever its FFVersion, moves with its rows, rules and rule values.
            // History rows start as NoZip.
            HashSet<string> cids = new HashSet<string>();
            using (var reader = DBUtils.ExecuteReader(this.Context, strSql, new SqlParam("NeedToHisTime", KDDbType.DateTime, currSystemTime), true))
            {
                while (reader.Read())
                {
                    string fcid = reader.GetString(0);
                    cids.Add(fcid);
                }
                reader.Close();
            }

            // 1.4.移动数据
            int batch = 0;
            int batchCount = BatchCountInfo.SnapBatchCount;
            HashSet<string> batchCids = GetBatchIds(cids, batchCount, batch);
            while (batchCids.Count > 0 && batch < BatchCountInfo.SnapMaxBatch)
            {
                // 1.4.1.快照插入与删除
                List<SqlObject> sqlObjs = new List<SqlObject>();
                StringBuilder whereSql = new StringBuilder();
                var sqlCardChoose = StringUtils.GetSqlWithCardinality(batchCids.Distinct().Count(), "@FCID", 2);
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("INSERT INTO t_BF_InstanceSnapHis(FCID, FXMLBody, FZipType, FCreateTime, FModifyTime, FBackUpTime, FFVersion) ");
                sbSql.AppendFormat("SELECT FCID, FXMLBody, '{0}' AS FZipType, FCreateTime, FModifyTime, @CurrentTime AS FBackUpTime, FFVersion ", ((int)ZipType.NoZip).ToString());
                sbSql.AppendLine("  FROM t_BF_InstanceSnap ");
                whereSql.AppendLine($" WHERE FCId IN {sqlCardChoose}");
                sbSql.AppendLine(whereSql.ToString());
                List<SqlParam> lstParams = new List<SqlParam>();
                lstParams.Add(new SqlParam("@CurrentTime", KDDbType.DateTime, this._currSystemTime));
                lstParams.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sbSql.ToString(), lstParams));

                // 1.4.1.数据备份后删除当前表数据
                string deleteSql = $"DELETE FROM t_BF_InstanceSnap {whereSql.ToString()} ";
                sqlObjs.Add(new SqlObject(deleteSql, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));

                // 1.4.2.插入历史规则值表
                StringBuilder sbsnap_r = new StringBuilder();
                // Same child-table order as MoveSnapToBack2: rule values through rule and row,
                // then rules through row, then rows.
                sbsnap_r.AppendLine($"INSERT INTO t_BF_SnapHis_RValue(FSRsId,FRulePKId, FRValue,FSTableName,FSId) ");
                sbsnap_r.AppendLine("SELECT a.FSRsId,a.FRulePKId, a.FRValue,a.FSTableName,a.FSId  ");
                sbsnap_r.AppendFormat($@"FROM T_BF_Snap_RValue a INNER JOIN  t_BF_Snap_Rule b on a.FRulePKId=b.FRulePKId 
                                     INNER JOIN  t_BF_Snap_Row c on b.FRowId=c.FRowId  {whereSql.ToString()} ");
                List<SqlParam> lstParams_r = new List<SqlParam>();
                lstParams_r.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sbsnap_r.ToString(), lstParams_r));
                // 1.4.2.数据备份后删除当前表数据
                string sqlDelBck_r = $@"DELETE  FROM T_BF_Snap_RValue  WHERE FRulePKId in
                                          (SELECT b.FRulePKId FROM t_BF_Snap_Rule b
                                         INNER JOIN t_BF_Snap_Row c on b.FRowId=c.FRowId  {whereSql.ToString()} ) ";
                sqlObjs.Add(new SqlObject(sqlDelBck_r, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));


                // 1.4.3.插入历史规则表
                StringBuilder sb2 = new StringBuilder();
                sb2.AppendLine($"INSERT INTO t_BF_SnapHis_Rule(FRulePKId,FRowId,FRuleInfoId,FCurOper,FHisOper,FRValueInfos) ");
                sb2.AppendLine("SELECT a.FRulePKId,a.FRowId,a.FRuleInfoId,a.FCurOper,a.FHisOper,a.FRValueInfos ");
                sb2.AppendFormat($"FROM t_BF_Snap_Rule a INNER JOIN  t_BF_Snap_Row b on a.FRowId=b.FRowId    {whereSql.ToString()} ");
                List<SqlParam> lstParams_rule = new List<SqlParam>();
                lstParams_rule.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sb2.ToString(), lstParams_rule));
                // 1.4.3.数据备份后删除当前表数据
                string deleteSql_rule = $@"DELETE  FROM t_BF_Snap_Rule WHERE FRowId in 
                                         (SELECT b.FRowId FROM   t_BF_Snap_Row b {whereSql.ToString()} ) ";
                sqlObjs.Add(new SqlObject(deleteSql_rule, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));

                // 1.4.4.插入历史行表
                StringBuilder sb3 = new StringBuilder();
                sb3.AppendLine($"INSERT INTO t_BF_SnapHis_Row(FRowId,FCID,FBillInfoId,FSId,FTId,FAmounts) ");
                sb3.AppendLine("SELECT a.FRowId,a.FCID,a.FBillInfoId,a.FSId,a.FTId,a.FAmounts ");
                sb3.AppendFormat($"FROM t_BF_Snap_Row  a  {whereSql.ToString()} ");
                List<SqlParam> lstParams_row = new List<SqlParam>();
                lstParams_row.Add(new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray()));
                sqlObjs.Add(new SqlObject(sb3.ToString(), lstParams_row));
                // 1.4.4.数据备份后删除当前表数据
                string deleteSql_row = $"DELETE FROM t_BF_Snap_Row  {whereSql.ToString()} ";
                sqlObjs.Add(new SqlObject(deleteSql_row, new SqlParam("@FCID", KDDbType.udt_varchartable, batchCids.ToArray())));

                using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    DBUtils.ExecuteBatch(this.Context, sqlObjs);
                    scope.Complete();
                }

                // 2.进入下一批处理
                batch++;
                batchCids = GetBatchIds(cids, batchCount, batch);
            }
        }

        #endregion

        #region 流程回写日志清理处理
        /// <summary>
        /// 清理回写日志，最多保留30天
        /// </summary>
        public void ClearWBLog()
        {
            // Any exception is logged under ClearWriteBackLog and swallowed, so a failed cleanup
            // does not reach the caller.
            try
            {
                // 1.读取系统参数配置的保留天数
                SystemParameterService _sysParamter = new SystemParameterService();
                object arg_holddays = _sysParamter.GetParamter(this.Context, 0, 0, "BF_SystemParameter", "FHoldDays", 0);
                // 保留天数
                int delCounts = 30;
                if (arg_holddays != null)
                {
                    delCounts = Convert.ToInt32(arg_holddays);
                }
                // The configured retention is capped at 30 days. A value of 0 makes the cutoff the
                // current server time.
                delCounts = delCounts > 30 ? 30 : delCounts;

                // 2.找出所有的数据
                TimeService _timeService = new TimeService();
                // 当前服务器时间
                DateTime currSystemTime = _timeService.GetSystemDateTime(this.Context);
                DateTime clearTime = currSystemTime.AddDays(-delCounts);

                SqlParam sqlParam = new SqlParam("@clearTime", KDDbType.DateTime, clearTime);
                string strSql = "SELECT Count(1) rws FROM T_BF_WBLOG WHERE FCREATETIME < @clearTime ";
                // Matching rows are counted once, and that count fixes the number of delete
                // rounds.
                int impCounts = DBUtils.ExecuteScalar<int>(this.Context, strSql, 0, sqlParam);

                if (impCounts > 0)
                {
                    int batchCounts = 1000;
                    // The number of deletes is the ceiling of the matches divided by 1000; 2500
                    // old rows give 2 + 1 = 3 deletes of at most 1000 rows each. Each delete
                    // reselects rows older than the cutoff.
                    int batchs = impCounts % batchCounts == 0 ? impCounts / batchCounts : impCounts / batchCounts + 1;
                    for (int i = 0; i < batchs; i++)
                    {
                        string sqlString =
                            @"DELETE FROM T_BF_WBLOG where FID in(
                                      select top 1000 FID FROM T_BF_WBLOG WHERE  FCREATETIME < @clearTime) ";
                        DBUtils.Execute(this.Context, sqlString, sqlParam);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ClearWriteBackLog", ex.Message, ex);
            }
        }
        #endregion

        #region 检查流程引用占用【框架服务】

        /// <summary>
        /// 批量匹配流程使用情况
        /// </summary>
        /// <param name="formId">单据标识</param>
        /// <param name="refParentEnityKey">单据表体主键</param>
        /// <param name="billIdEntryIds">单据内码（携带表头表体键值对）</param>
        /// <param name="exceptTargetTbNames">排除的目标表组合（暂时只作用于历史数据）</param>
        /// <returns>存在下推的单据内码列表</returns>
        public virtual List<long> BillIsPush(string formId, string refParentEnityKey, Dictionary<long, List<long>> billIdEntryIds, Dictionary<string, int> exceptTargetTbNames = null)
        {
            // Returns the bill ids (dictionary keys) that have at least one entry pushed down with
            // FIsBreak=0 in current, history, backup or archived entries. exceptTargetTbNames
            // drops routes that lead to the listed target tables.
            List<long> pushedIds = new List<long>();
            // 单据没有找到或分录Id空就终止循环
            if (billIdEntryIds == null || billIdEntryIds.Count == 0)
            {
                return pushedIds;
            }
            BusinessFlowMetadataReader _reader = new BusinessFlowMetadataReader(this.Context);
            TableDefine tbDefine = _reader.GetTableDefine(formId, refParentEnityKey, false);
            if (tbDefine == null)
            {
                return pushedIds;
            }

            // 1.汇总全部分录Id
            List<long> allEntryIds = new List<long>();
            foreach (var kv in billIdEntryIds)
            {
                allEntryIds.AddRange(kv.Value);
            }
            // Zero entry ids are dropped and duplicates are removed across all bills. If no ids
            // remain, an empty list is returned.
            allEntryIds.RemoveAll(x => x == 0);
            List<long> remainIds = allEntryIds.Distinct().ToList();
            if (remainIds.Count == 0)
            {
                return pushedIds;
            }

            // GetSTableTuple may create a session temp table of archived entries inside this
            // scope. It is dropped before the scope ends.
            using (var sessionScope = new SessionScope())
            {
                List<Tuple<string, bool>> tbNames = this.GetSTableTuple(remainIds, tbDefine);

                // For history-style sources the exclusion uses the dictionary values as table ids
                // and skips zeros. For the current source it uses the keys as table names.
                bool flagExpt = (exceptTargetTbNames != null && exceptTargetTbNames.Count > 0);

                // 2.单张单据时，任一表匹配到即可
                if (billIdEntryIds.Count == 1)
                {
                    // With one bill, any matching entry is enough. A TOP 1 query per source stops
                    // at the first source that returns a row, and ExecuteScalar gives 0 when none
                    // does.
                    long[] arrRefIds = remainIds.ToArray();
                    // 生成SQL，先检查当前数据的引用，再检查历史数据的引用【不检查下推破坏的】
                    foreach (var item in tbNames)
                    {
                        var tupleItem = this.BuildExecSql(item, arrRefIds, tbDefine, flagExpt, exceptTargetTbNames, true);
                        int iCount = DBUtils.ExecuteScalar<int>(this.Context, tupleItem.Item1, 0, tupleItem.Item2);
                        if (iCount > 0)
                        {
                            pushedIds.Add(billIdEntryIds.First().Key);
                            break;
                        }
                    }
                }
                else
                {
                    // With several bills, matched source ids are collected and removed from the
                    // ids searched in later sources. When none remain, the loop ends.
                    List<long> lstRefIds = new List<long>();
                    foreach (var item in tbNames)
                    {
                        // 已匹配到的分录不再检索
                        if (lstRefIds.Count > 0)
                        {
                            remainIds.RemoveAll(x => lstRefIds.Contains(x));
                        }

                        if (remainIds.Count == 0)
                        {
                            break;
                        }

                        long[] arrRefIds = remainIds.ToArray();
                        var tupleItem = this.BuildExecSql(item, arrRefIds, tbDefine, flagExpt, exceptTargetTbNames, false);
                        using (IDataReader reader = DBUtils.ExecuteReader(this.Context, tupleItem.Item1, tupleItem.Item2.ToList()))
                        {
                            while (reader.Read())
                            {
                                long rowId = Convert.ToInt64(reader["FSId"]);
                                lstRefIds.Add(rowId);
                            }
                        }
                    }

                    // 按分录匹配出存在下推的单据
                    if (lstRefIds.Count > 0)
                    {
                        // A bill counts as pushed when any of its entries matched. For example,
                        // with bills 1:{10,11} and 2:{20} and a match on 11, only bill 1 is
                        // returned.
                        foreach (var kv in billIdEntryIds)
                        {
                            if (kv.Value.Any(x => lstRefIds.Contains(x)))
                            {
                                pushedIds.Add(kv.Key);
                            }
                        }
                    }
                }
                // A fourth source means an archive temp table was created, and it is dropped here.
                if (tbNames.Count == 4)
                {
                    DBUtils.DropSessionTemplateTable(this.Context, tbNames[3].Item1);
                }
            }
            return pushedIds;
        }

        /// <summary>
        /// 获取需要检索的实例执行表（含历史、备份及归档临时表）
        /// </summary>
        /// <returns>表名与是否历史表</returns>
        public virtual List<Tuple<string, bool>> GetSTableTuple(List<long> entryIds, TableDefine tableDefine)
        {
            // Builds the list of entry sources to search; the bool marks sources that store
            // integer table ids. Without a sequence number only the current table is listed.
            bool isHisTable = true;

            List<Tuple<string, bool>> tbNames = new List<Tuple<string, bool>>();
            tbNames.Add(new Tuple<string, bool>("t_BF_InstanceEntry", !isHisTable));
            if (tableDefine.Seq != 0)
            {
                tbNames.Add(new Tuple<string, bool>("t_BF_InstanceEntryHis", isHisTable));
                tbNames.Add(new Tuple<string, bool>("t_BF_InstEntryBackUp", isHisTable));

                long[] arrEntryIds = entryIds.ToArray();
                string sqlCardChoose = StringUtils.GetSqlWithCardinality(arrEntryIds.Length, "@FID", 1);
                SqlParam sqlParam = new SqlParam("@FID", KDDbType.udt_inttable, arrEntryIds);
                // Archive files are found through the log by target ids (FTId). Only their entry
                // tables are unpacked, into one session temp table added as the fourth source, and
                // callers drop it.
                HashSet<long> hisIds = this.ReadArchiveFiles(tableDefine.Seq, sqlCardChoose, sqlParam);
                if (hisIds.Count > 0)
                {
                    string tmpTableEntryBack = this.CreateInstEntryBackUpTmpTable();
                    this.MoveArchiveFileToTmpTable(hisIds, string.Empty, tmpTableEntryBack, string.Empty);
                    tbNames.Add(new Tuple<string, bool>(tmpTableEntryBack, isHisTable));
                }
            }
            return tbNames;
        }

        /// <summary>
        /// 生成SQL语句
        /// </summary>
        /// <param name="tupleItem"></param>
        /// <param name="arrRefIds"></param>
        /// <param name="tbDefine"></param>
        /// <param name="isExcept"></param>
        /// <param name="exceptTargetTbNames"></param>
        /// <param name="isEvery"></param>
        /// <returns></returns>
        private Tuple<string, SqlParam[]> BuildExecSql(Tuple<string, bool> tupleItem,
            long[] arrRefIds, TableDefine tbDefine,
            bool isExcept, Dictionary<string, int> exceptTargetTbNames, bool isEvery)
        {
            // Builds a query over one entry source for routes whose source row is one of arrRefIds
            // in tbDefine with FIsBreak=0. isEvery selects a TOP 1 existence check instead of the
            // list of distinct FSId.
            List<SqlParam> lstSqlParam = new List<SqlParam>();
            StringBuilder sbSql = new StringBuilder();
            if (isEvery)
            {
                // 单单或单分录
                sbSql.AppendFormat($"SELECT TOP 1 1  FROM {tupleItem.Item1} t0 ").AppendLine();
            }
            else
            {
                // 多单或多分录
                sbSql.AppendFormat($"SELECT distinct t0.FSId FROM {tupleItem.Item1} t0 ").AppendLine();
            }

            // The id filter has three forms: one id as @FSId, up to 20 written inline, or more as
            // a table-valued @FID joined as t2. The trailing "and" or "Where" is completed by the
            // table condition below; for 5 ids the text reads Where t0.FSId in (1,2,3,4,5) and,
            // followed by that condition.
            if (arrRefIds.Length == 1)
            {
                sbSql.AppendLine("Where t0.FSId = @FSId and ");
                lstSqlParam.Add(new SqlParam("@FSId", KDDbType.Int64, arrRefIds[0]));
            }
            else if (arrRefIds.Length <= 20)
            {
                sbSql.AppendFormat($"Where t0.FSId in ({string.Join(",", arrRefIds)}) and ");
            }
            else
            {
                string sqlCardChoose = StringUtils.GetSqlWithCardinality(arrRefIds.Length, "@FID", 1);
                lstSqlParam.Add(new SqlParam("@FID", KDDbType.udt_inttable, arrRefIds));
                sbSql.AppendFormat($" INNER JOIN {sqlCardChoose} t2 ON (t2.FID = t0.FSId )  ").AppendLine();
                sbSql.Append("Where ");
            }

            // Sources with integer ids filter on tbDefine.Seq, and the current table filters on
            // the table number.
            if (tupleItem.Item2)
            {
                sbSql.AppendLine("t0.FSTableId = @FTTableId ");
                lstSqlParam.Add(new SqlParam("@FTTableId", KDDbType.Int32, tbDefine.Seq));
            }
            else
            {
                sbSql.AppendLine("t0.FSTableName = @FSTableName ");
                lstSqlParam.Add(new SqlParam("@FSTableName", KDDbType.AnsiString, tbDefine.TableNumber));
            }
            sbSql.AppendLine("and t0.FIsBreak=0 ");

            // 处理排除的目标表
            if (isExcept)
            {
                if (tupleItem.Item2)
                {
                    // Zero table ids are removed. If none remain, no exclusion is added for this
                    // source.
                    List<int> lstTbIds = exceptTargetTbNames.Values.ToList();
                    lstTbIds.RemoveAll(x => { return x == 0; });
                    if (lstTbIds.Count > 0)
                    {
                        sbSql.AppendFormat("and t0.FTTableId not in ({0})", string.Join(",", lstTbIds.ToArray()));
                    }
                }
                else
                {
                    // Names are written inline with any single quote inside a name doubled, then
                    // joined into a quoted, comma-separated list.
                    string[] exceptNames = exceptTargetTbNames.Keys.Select(x => x == null ? x : x.Replace("'", "''")).ToArray();
                    sbSql.AppendFormat("and t0.FTTableName not in ('{0}')", string.Join("','", exceptNames));
                }
            }

            return Tuple.Create(sbSql.ToString(), lstSqlParam.ToArray());
        }
        #endregion

        /// <summary>
        /// 表的压缩类型
        /// </summary>
        private enum ZipType
        {
            /// <summary>
            /// 不压缩
            /// </summary>
            NoZip = 0,

            /// <summary>
            /// 压缩
            /// </summary>
            MSGZip = 1
        }

    }
}
