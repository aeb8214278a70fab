/*
 * Converts write-back sheets (Sheet<T> with rows, rules and source rows) to and from stored
 * snapshot forms: DynamicObject snapshot collections (AddRows, UpdateRows2, CreateSheet) and three
 * DataTables for rows, rules and rule values (SheetToDataTable, GetRowData). Each row's table
 * names, flow, line and amount field pairs are joined with "$%$" into a bill-info string, and each
 * rule's id, form, fields and way into a rule-info string. These strings are kept once in
 * t_bf_Snap_BillInfo and t_BF_Snap_RuleInfo and referred to by integer id. Ids are resolved
 * through two per-instance dictionary caches, then a query, then an insert with a new sequence id.
 * Each public entry sets _cxt before the private database helpers use it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Transactions;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 业务流程回写帮助类
    /// </summary>
    public class BusinessFlowWriteBackHelper<T> where T : IDbIdentifier<T>
    {
        #region 成员变量

        /// <summary>
        /// Operation names that MapROper turns into "1" and "2" and that GetROper turns back.
        /// </summary>
        const string _save = "Save";
        const string _audit = "Audit";

        /// <summary>
        /// 分割字符串
        /// </summary>
        string _splitStr = "$%$";

        /// <summary>
        /// Static, so one lock is shared by every instance with the same T; it serializes sequence
        /// fetches so two callers never run a fetch at the same time.
        /// </summary>
        static object _lockObj = new object();

        /// <summary>
        /// 上下文
        /// </summary>
        Context _cxt;

        /// <summary>
        /// 缓存billinfo
        /// </summary>
        ConcurrentDictionary<int, string> _dicBillInfo = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// 缓存ruleInfo
        /// </summary>
        ConcurrentDictionary<int, string> _dicRuleInfo = new ConcurrentDictionary<int, string>();


        #endregion

        #region 写入快照
        /// <summary>
        /// 写入sheet快照类型数据
        /// </summary>
        /// <param name="cxt"></param>
        /// <param name="dymObj">快照行素影射的单据快照对象</param>
        /// <param name="sheet"></param>
        /// <param name="sheetType"></param>
        public void AddRows(Context cxt,
            Sheet<T> sheet,
            SheetSnapshotType sheetType,
            DynamicObject dymObj)
        {
            // The private lookups below (GetBillInfoId, GetRuleInfoId) query and insert through
            // this context.
            this._cxt = cxt;
            SheetSnapRowType rowType = new SheetSnapRowType();
            var rows = sheetType.RowsProperty.GetValue(dymObj) as DynamicObjectCollection;
            // The snapshot is rebuilt from scratch, so it holds only the rows of the given sheet;
            // earlier rows are dropped, not merged.
            rows.Clear();
            foreach (var row in sheet.Rows)
            {
                //这是行的扫描快照
                var rowObj = rowType.CreateInstance() as DynamicObject;

                // Either a cached id, an id found in t_bf_Snap_BillInfo, or a new id inserted
                // there, so this step can write to the database.
                int billInfoId = this.GetBillInfoId(row);
                // Amount values joined by ';' in SAmounts order, e.g. values 10 and 2.5 give
                // "10;2.5"; the matching field pairs live in the bill info.
                string takeValue = this.FormatTakeValue(row);

                rowType.BillInfoIdProperty.SetValue(rowObj, billInfoId);
                // Only entity ids are stored per row; the table names are recovered from the bill
                // info when CreateSheet rebuilds the row.
                rowType.SIdProperty.SetValue(rowObj, row.SId.EId);
                rowType.TIdProperty.SetValue(rowObj, row.Id.EId);
                rowType.AmountsProperty.SetValue(rowObj, takeValue);
                rows.Add(rowObj);

                // Rules go into this row object's own rule collection, so each rule belongs to
                // exactly one snapshot row.
                this.AddRules(row, row.WRules, rowType, rowObj);

            }
            // Keys are assigned in one pass after every row has been built.
            SequenceHelper.GetINSSeqReader(this._cxt).AutoSetPrimaryKey(rows, rowType);
        }

        /// <summary>
        /// 填充快照规则到主快照
        /// </summary>
        /// <param name="rules"></param>
        /// <param name="rowType"></param>
        /// <param name="rowObj"></param>
        private void AddRules(
            Row<T> sRow,
            WRules<T> rules,
            SheetSnapRowType rowType,
            DynamicObject rowObj)
        {
            SheetSnapRuleType ruleType = new SheetSnapRuleType();
            DynamicObjectCollection rowRules = rowType.RulesProperty.GetValue(rowObj) as DynamicObjectCollection;
            foreach (var rule in rules)
            {
                // A rule with no source rows is not stored, so it does not come back when
                // CreateSheet rebuilds the sheet.
                if (rule.SRs.Count == 0)
                {
                    continue;
                }
                DynamicObject ruleObj = ruleType.CreateInstance() as DynamicObject;

                // Rule identity (id, forms, fields, way) is stored once in t_BF_Snap_RuleInfo and
                // referred to here by id.
                int ruleInfoId = this.GetRuleInfoId(rule);

                ruleType.FRuleInfoIdProperty.SetValue(ruleObj, ruleInfoId);
                // Stored as "1" for Save, "2" for Audit, "" for anything else; GetROper reverses
                // this.
                ruleType.CurOperProperty.SetValue(ruleObj, this.MapROper(rule.Op));
                ruleType.HisOperProperty.SetValue(ruleObj, this.MapROper(rule.HOp));

                // One source row is stored inline as a string; several are stored as child
                // records. CreateSheet tells the two apart by whether RValueInfos is blank.
                if (rule.SRs.Count == 1)
                {
                    var rvalueInfo = this.FormatRValueInfo(rule, sRow);
                    ruleType.RValueInfosProperty.SetValue(ruleObj, rvalueInfo);
                }
                else
                {
                    // The empty string is the marker CreateSheet reads to load the child records
                    // instead of parsing RValueInfos.
                    ruleType.RValueInfosProperty.SetValue(ruleObj, "");
                    this.AddSRS(rule.SRs, ruleType, ruleObj);
                }

                rowRules.Add(ruleObj);
            }
        }

        /// <summary>
        /// 规则的多个原数据
        /// </summary>
        /// <param name="sRs"></param>
        /// <param name="ruleType"></param>
        private void AddSRS(
            WSRows<T> sRs,
            SheetSnapRuleType ruleType,
            DynamicObject ruleObj)
        {
            SheetSnapSRSType sRsType = new SheetSnapSRSType();
            DynamicObjectCollection ruleSourceSRs = ruleType.SRSProperty.GetValue(ruleObj) as DynamicObjectCollection;
            foreach (var sr in sRs)
            {
                //这是行的工作执行快照
                var sRsObj = sRsType.CreateInstance() as DynamicObject;

                // Each source row keeps its own table and entity id because they can differ from
                // the row's source.
                sRsType.RValueProperty.SetValue(sRsObj, sr.Val);
                sRsType.STableNameProperty.SetValue(sRsObj, sr.SId.Tbl);
                sRsType.FSIdProperty.SetValue(sRsObj, sr.SId.EId);
                ruleSourceSRs.Add(sRsObj);
            }
        }

        #endregion

        /// <summary>
        /// 清空原快照行后按当前单据重新写入
        /// </summary>
        /// <param name="cxt"></param>
        /// <param name="currentSheet"></param>
        /// <param name="snapshotNewType"></param>
        /// <param name="dbSnapshot"></param>
        public void UpdateRows2(Context cxt,
            Sheet<T> currentSheet,
            SheetSnapshotType snapshotNewType,
            DynamicObject dbSnapshot)
        {
            var oldRows = snapshotNewType.RowsProperty.GetValue(dbSnapshot) as DynamicObjectCollection;
            // AddRows clears the same collection again, so the result is the same as calling
            // AddRows directly.
            oldRows.Clear();
            this.AddRows(cxt, currentSheet, snapshotNewType, dbSnapshot);
        }

        #region 重建Sheet
        /// <summary>
        /// Reverse of AddRows: reads the snapshot rows and restores ids, rules, source rows and
        /// amounts. Throws KDException when a referenced bill-info or rule-info record cannot be
        /// found.
        /// </summary>
        public Sheet<T> CreateSheet(Context cxt, SheetSnapshotType sheetType, DynamicObject sheetDObj)
        {
            this._cxt = cxt;
            Sheet<T> sheet = new Sheet<T>();
            sheet.Id = Convert.ToString(sheetType.CIdProperty.GetValue(sheetDObj));
            DynamicObjectCollection rows = sheetType.RowsProperty.GetValue(sheetDObj) as DynamicObjectCollection;

            SheetSnapRowType rowType = new SheetSnapRowType();
            foreach (var row in rows)
            {
                int billInfoId = Util.ObjectUtils.Object2Int(rowType.BillInfoIdProperty.GetValue(row));
                // Parts by position: [0] source table, [1] target table, [2] flow, [3] line id,
                // [4] amount field pairs.
                string[] billInfos = this.GetBillInfo(billInfoId);

                Row<T> ro = new Row<T>();
                // The identifiers created here carry table names and EId 0; the entity ids from
                // the snapshot row are written next.
                this.CastBillInfoToRow(ro, billInfos);
                T tId = ro.Id;
                tId.EId = ObjectUtils.Object2Int64(rowType.TIdProperty.GetValue(row));
                T sId = ro.SId;
                sId.EId = ObjectUtils.Object2Int64(rowType.SIdProperty.GetValue(row));


                DynamicObjectCollection rules = rowType.RulesProperty.GetValue(row) as DynamicObjectCollection;
                var ruleType = new SheetSnapRuleType();
                foreach (var rule in rules)
                {
                    int ruleInfoId = Util.ObjectUtils.Object2Int(ruleType.FRuleInfoIdProperty.GetValue(rule));
                    string[] ruleInfos = this.GetRuleInfo(ruleInfoId);
                    WRule<T> wRule = new WRule<T>();
                    this.CastRuleInfoToRule(wRule, ruleInfos);

                    // Every rebuilt rule shares the row's source identifier.
                    wRule.SId = ro.SId;
                    // "1" gives Save, "2" gives Audit, any other stored value gives "".
                    wRule.Op = this.GetROper(ruleType.CurOperProperty.GetValue(rule) as string);
                    wRule.HOp = this.GetROper(ruleType.HisOperProperty.GetValue(rule) as string);

                    string rValueStr = ruleType.RValueInfosProperty.GetValue(rule) as string;

                    // Blank means AddRules wrote several source rows as child records; otherwise
                    // the string holds the single source row.
                    if (string.IsNullOrWhiteSpace(rValueStr))
                    {
                        var sRSs = ruleType.SRSProperty.GetValue(rule) as DynamicObjectCollection;
                        var sRSsType = new SheetSnapSRSType();
                        foreach (var sRS in sRSs)
                        {
                            var wsRow = new WSRow<T>();
                            // The cast through object only succeeds when T is Id or a type Id
                            // converts to by reference; otherwise it throws InvalidCastException.
                            T srId = (T)(object)new Id(Util.ObjectUtils.Object2String(sRSsType.STableNameProperty.GetValue(sRS)), Util.ObjectUtils.Object2Int64(sRSsType.FSIdProperty.GetValue(sRS)));
                            wsRow.SId = srId;
                            wsRow.Val = Util.ObjectUtils.ToDecimal(sRSsType.RValueProperty.GetValue(sRS));
                            wRule.SRs.Add(wsRow);
                        }
                    }
                    else
                    {
                        // Returns [table, entity id, value]; e.g. "T_X;1001;12.5" gives T_X, 1001
                        // and 12.5, while "12.5" alone takes table and id from the row's source.
                        var rValues = this.RFormatRValueInfo(ro, rValueStr);
                        var wsRow = new WSRow<T>();
                        wsRow.SId = (T)(object)new Id(rValues[0], Util.ObjectUtils.Object2Int64(rValues[1]));
                        wsRow.Val = Util.ObjectUtils.ToDecimal(rValues[2]);
                        wRule.SRs.Add(wsRow);
                    }

                    ro.WRules.Add(wRule);
                }

                // Field pairs such as "A&B;C&D" are matched by index to the stored amounts, e.g.
                // "10;2.5" gives A to B with 10 and C to D with 2.5.
                string sentryValue = billInfos[4];
                if (string.IsNullOrWhiteSpace(sentryValue) == false)
                {
                    var takeInfos = this.RFormatTakeInfo(sentryValue);
                    // The values are matched to the field pairs by index. If the stored amounts
                    // hold fewer parts than the bill info holds pairs, takeValues[takeIndex] throws.
                    var takeValues = this.RFormatTakeValue(ObjectUtils.Object2String(rowType.AmountsProperty.GetValue(row)));
                    int takeIndex = 0;
                    foreach (var takeInfoItem in takeInfos)
                    {
                        // s[0] is the source field and s[1] the target field of one pair.
                        var s = this.RFormatTakeInfoItem(takeInfoItem);
                        SAmount takeInfo = new SAmount()
                        {
                            SFld = s[0],
                            TFld = s[1],
                            Val = ObjectUtils.ToDecimal(takeValues[takeIndex])
                        };
                        ro.SAmounts.Add(takeInfo);
                        takeIndex++;
                    }
                }

                sheet.Rows.Add(ro);
            }

            return sheet;
        }
        #endregion ;

        #region 流程快照转DataTable
        /// <summary>
        /// Tables come back in the order row, rule, rule value. A maxRow of 0 means no limit; the
        /// check runs after a whole sheet is added, so sheets are never split and the row count can
        /// pass maxRow, e.g. 95 rows plus a 10-row sheet gives 105 before stopping. handledSheets
        /// tells the caller which sheets were written.
        /// </summary>
        public List<DataTable> SheetToDataTable(Context cxt, List<Sheet<T>> sheets, List<Sheet<T>> handledSheets, int maxRow = 0)
        {
            List<DataTable> result = new List<DataTable>();
            var rowDt = TableHelper.GetINSRowTable();
            var ruleDt = TableHelper.GetINSRuleTable();
            var rValueDt = TableHelper.GetINSRValueTable();
            result.Add(rowDt);
            result.Add(ruleDt);
            result.Add(rValueDt);
            foreach (var sheet in sheets)
            {
                this.GetRowData(cxt, sheet, rowDt, ruleDt, rValueDt);
                handledSheets.Add(sheet);
                if (maxRow > 0 && rowDt.Rows.Count >= maxRow)
                {
                    break;
                }
            }

            return result;
        }

        public void GetRowData(Context cxt,
            Sheet<T> sheet,
            DataTable rowDt,
            DataTable ruleDt,
            DataTable rValueDt)
        {
            // An empty sheet adds nothing, but SheetToDataTable still counts it as handled.
            if (sheet.Rows.Count < 1)
            {
                return;
            }
            this._cxt = cxt;
            string sheetId = sheet.Id;
            foreach (var row in sheet.Rows)
            {
                long rowId = 0L;
                lock (_lockObj)
                {
                    // Each row gets its own id, used as FRowId to link its rules.
                    rowId = SequenceHelper.GetRowSequence(this._cxt, 10000, 1).First();
                }


                var rowObj = rowDt.NewRow();
                rowObj["FBillInfoId"] = this.GetBillInfoId(row);
                rowObj["FSID"] = row.SId.EId;
                rowObj["FTID"] = row.Id.EId;
                rowObj["FAmounts"] = this.FormatTakeValue(row);
                // FCID links the row to its sheet.
                rowObj["FCID"] = sheetId;
                rowObj["FRowId"] = rowId;
                rowDt.Rows.Add(rowObj);

                foreach (var rule in row.WRules)
                {
                    // Rules with no source rows are skipped, as in AddRules; a null list is
                    // skipped too.
                    if (rule.SRs == null || rule.SRs.Count == 0)
                    {
                        continue;
                    }
                    var ruleObj = ruleDt.NewRow();
                    long ruleId = 0l;
                    lock (_lockObj)
                    {
                        ruleId = SequenceHelper.GetRuleSequence(this._cxt, 10000, 1).First();
                    }
                    // The rule id links any rule-value records to this rule through FRULEPKID.
                    ruleObj["FRulePKId"] = ruleId;
                    ruleObj["FRowId"] = rowId;
                    ruleObj["FRuleInfoId"] = this.GetRuleInfoId(rule);
                    ruleObj["FCUROPER"] = this.MapROper(rule.Op);
                    ruleObj["FHISOPER"] = this.MapROper(rule.HOp);

                    // Same single/multiple split as AddRules; several source rows go to rValueDt,
                    // one record each, all pointing at ruleId.
                    if (rule.SRs.Count == 1)
                    {
                        var rvalueInfo = this.FormatRValueInfo(rule, row);
                        ruleObj["FRValueInfos"] = rvalueInfo;
                    }
                    else
                    {
                        foreach (var sr in rule.SRs)
                        {
                            var rValueObj = rValueDt.NewRow();

                            long rValueId = 0l;
                            lock (_lockObj)
                            {
                                rValueId = SequenceHelper.GetRValueSequence(this._cxt, 10000, 1).First();
                            }
                            rValueObj["FSRSID"] = rValueId;
                            rValueObj["FRULEPKID"] = ruleId;
                            rValueObj["FRVALUE"] = sr.Val;
                            rValueObj["FSTABLENAME"] = sr.SId.Tbl;
                            rValueObj["FSID"] = sr.SId.EId;
                            rValueDt.Rows.Add(rValueObj);
                        }
                    }

                    // The rule record is added after its value records have been created.
                    ruleDt.Rows.Add(ruleObj);
                }

            }
        }

        #endregion

        #region 快照行素的单据索引信息
        /// <summary>
        /// 根据数据库标识取单据索引
        /// </summary>
        /// <param name="billInfoId"></param>
        /// <returns></returns>
        private string[] GetBillInfo(int billInfoId)
        {
            // Cache hit by key; a blank cached value counts as a miss and falls through to the
            // database.
            string billInfo = this._dicBillInfo.Where(x => x.Key == billInfoId).Select(x => x.Value).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(billInfo))
            {
                return this.RFormatBillInfo(billInfo);
            }
            billInfo = this.GetBillInfoById(billInfoId);
            if (string.IsNullOrWhiteSpace(billInfo))
            {
                // A bill-info id that is in a snapshot but missing from the table cannot be
                // rebuilt, so this stops with an error.
                string msg = string.Format(ResManager.LoadKDString("t_bf_Snap_BillInfo表中内码为【{0}】的信息被删除", "002002030036951", SubSystemType.FORM), billInfoId);
                throw new KDException("BillInfo", msg);
            }
            return this.RFormatBillInfo(billInfo);
        }
        /// <summary>
        /// 根据數據標識查詢
        /// </summary>
        /// <param name="billInfoId"></param>
        /// <returns></returns>
        private string GetBillInfoById(int billInfoId)
        {
            string billInfo = string.Empty;
            string sql = @"select FBillInfoId ,FSTableName,FTTableName,FFlowId,FFlowLineId,FControlKeys
                                       from t_bf_Snap_BillInfo where FBillInfoId= @FBillInfoId";

            var parms = new List<SqlParam>();
            parms.Add(new SqlParam("@FBillInfoId", KDDbType.Int32, billInfoId));

            using (var reader = DBUtils.ExecuteReader(this._cxt, sql, parms))
            {
                // Only the first matching record is used; it is cached under the id and returned.
                while (reader.Read())
                {
                    string sTable = ObjectUtils.Object2String(reader["FSTableName"]);
                    string tTable = ObjectUtils.Object2String(reader["FTTableName"]);
                    string flowId = ObjectUtils.Object2String(reader["FFlowId"]);
                    string flowLineId = ObjectUtils.Object2String(reader["FFlowLineId"]);
                    string controlKeys = ObjectUtils.Object2String(reader["FControlKeys"]);
                    billInfo = this.FormatBillInfo(sTable, tTable, flowId, flowLineId, controlKeys);
                    this._dicBillInfo[billInfoId] = billInfo;
                    return billInfo;
                }
            }
            return billInfo;
        }

        /// <summary>
        /// 取得数据存储单据信息
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private int GetBillInfoId(Row<T> row)
        {
            string billInfo = this.CastRowToBillInfo(row);

            // Reverse lookup by the full string, ignoring case. FirstOrDefault gives 0 when
            // nothing matches, so 0 means "not cached" and goes on to the database.
            int billInfoId = this._dicBillInfo.Where(x => x.Value.EqualsIgnoreCase(billInfo)).Select(x => x.Key).FirstOrDefault();

            if (billInfoId != 0)
            {
                return billInfoId;
            }
            billInfoId = this.GetBillInfoIdInDB(billInfo);
            return billInfoId;

        }

        /// <summary>
        /// /根据数据库存储索引取数据
        /// </summary>
        /// <param name="billInfo"></param>
        /// <returns></returns>
        private int GetBillInfoIdInDB(string billInfo)
        {
            //查缓存库
            int billInfoId = 0;
            var infos = this.RFormatBillInfo(billInfo);
            // The query narrows by tables and line id; flow and amount field pairs are then
            // compared in code, ignoring case.
            string sql = @"select FBillInfoId,FFlowId, FControlKeys from t_bf_Snap_BillInfo
                        where FSTableName=@FSTableName and FTTableName=@FTTableName and FFlowLineId=@FFlowLineId ";
            var parms = new List<SqlParam>();
            parms.Add(new SqlParam("@FSTableName", KDDbType.AnsiString, infos[0]));
            parms.Add(new SqlParam("@FTTableName", KDDbType.AnsiString, infos[1]));
            parms.Add(new SqlParam("@FFlowLineId", KDDbType.Int32, infos[3]));

            using (System.Data.IDataReader reader = DBUtils.ExecuteReader(this._cxt, sql, parms))
            {
                while (reader.Read())
                {
                    if (ObjectUtils.Object2String(reader["FFlowId"]).EqualsIgnoreCase(infos[2])
                        && ObjectUtils.Object2String(reader["FControlKeys"]).EqualsIgnoreCase(infos[4])
                    )
                    {
                        billInfoId = int.Parse(reader["FBillInfoId"].ToString());
                        this._dicBillInfo[billInfoId] = billInfo;
                        return billInfoId;
                    }
                }
            }
            // No stored match: a new id is taken from the sequence and inserted, so a given bill
            // info is stored once per match.
            lock (_lockObj)
            {
                billInfoId = SequenceHelper.GetBillInfoSequence2(this._cxt, 1).First();
            }
            using (KDTransactionScope tx = new KDTransactionScope(TransactionScopeOption.Required))
            {
                sql = @"INSERT INTO t_bf_Snap_BillInfo 
                  (FBillInfoId,FSTableName,FTTableName,FFlowId,FFlowLineId,FControlKeys) 
                  values(@FBillInfoId,@FSTableName,@FTTableName,@FFlowId,@FFlowLineId,@FControlKeys);";
                parms.Clear();
                parms.Add(new SqlParam("@FBillInfoId", KDDbType.Int32, billInfoId));
                parms.Add(new SqlParam("@FSTableName", KDDbType.AnsiString, infos[0]));
                parms.Add(new SqlParam("@FTTableName", KDDbType.AnsiString, infos[1]));
                parms.Add(new SqlParam("@FFlowId", KDDbType.AnsiString, infos[2]));
                parms.Add(new SqlParam("@FFlowLineId", KDDbType.Int32, infos[3]));
                parms.Add(new SqlParam("@FControlKeys", KDDbType.AnsiString, infos[4]));

                DBUtils.Execute(this._cxt, sql, parms);
                tx.Complete();
            }
            // Cached after the insert so later rows with the same bill info skip the database.
            this._dicBillInfo[billInfoId] = billInfo;
            return billInfoId;

        }

        /// <summary>
        /// 将行信息转换为单据索引
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private string CastRowToBillInfo(Row<T> row)
        {
            //source table
            string sTableName = row.SId.Tbl == null ? "" : row.SId.Tbl.Trim();
            //target table
            string tTableName = row.Id.Tbl == null ? "" : row.Id.Tbl.Trim();
            //流程
            string flowView = row.FId == null ? "" : row.FId.Trim();
            //线
            string lId = row.LId.ToString();

            //转换控制条件
            string controlKeys = this.FormatTakeInfo(row);

            string billInfo = this.FormatBillInfo(sTableName, tTableName, flowView, lId, controlKeys);
            return billInfo;
        }

        /// <summary>
        /// 将单据索引赋值到行信息对象中
        /// </summary>
        /// <param name="row"></param>
        /// <param name="infos"></param>
        private void CastBillInfoToRow(Row<T> row, string[] infos)
        {
            // Entity ids are left at 0 here; CreateSheet fills them from the snapshot row.
            IDbIdentifier<T> idSr = (IDbIdentifier<T>)(object)new Id(infos[0], 0L);
            row.SId = (T)idSr;
            IDbIdentifier<T> idTr = (IDbIdentifier<T>)(object)new Id(infos[1], 0L);
            row.Id = (T)idTr;
            row.FId = infos[2];
            // The line id is stored as text in the bill-info string and parsed back to an int.
            row.LId = Util.ObjectUtils.Object2Int(infos[3]);
        }


        /// <summary>
        /// 对单据索引按分割字符串拼接插入数据库
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="tTableName"></param>
        /// <param name="flowView"></param>
        /// <param name="flowLineId"></param>
        /// <param name="takeInfo"></param>
        /// <returns></returns>
        private string FormatBillInfo(string sTableName, string tTableName, string flowView, string flowLineId, string takeInfo)
        {
            // Parts are joined in fixed order with the separator. A part that itself contains
            // "$%$" would split into extra parts in RFormatBillInfo.
            return string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}", this._splitStr, sTableName, tTableName, flowView, flowLineId, takeInfo);
        }

        /// <summary>
        /// 对单据索引按分割字符串拼接之前逆向逻辑
        /// </summary>
        /// <param name="billInfo"></param>
        /// <returns></returns>
        private string[] RFormatBillInfo(string billInfo)
        {
            // StringSplitOptions.None keeps empty parts, so positions stay fixed; e.g. empty
            // amount fields still give "" at [4].
            return billInfo.Split(new string[] { this._splitStr }, StringSplitOptions.None);
        }

        #endregion

        #region 快照规则的单据索引信息
        /// <summary>
        /// 根据数据库标识取单据索引
        /// </summary>
        /// <param name="ruleInfoId"></param>
        /// <returns></returns>
        private string[] GetRuleInfo(int ruleInfoId)
        {
            // Cache hit by key; a blank cached value counts as a miss and falls through to the
            // database.
            string ruleInfo = this._dicRuleInfo.Where(x => x.Key == ruleInfoId).Select(x => x.Value).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(ruleInfo))
            {
                return this.RFormatRuleInfo(ruleInfo);
            }
            ruleInfo = this.GetRuleInfoById(ruleInfoId);
            if (string.IsNullOrWhiteSpace(ruleInfo))
            {
                // A rule-info id that is in a snapshot but missing from the table cannot be
                // rebuilt, so this stops with an error.
                string msg = string.Format(ResManager.LoadKDString("t_bf_Snap_RuleInfo表中内码为【{0}】的信息被删除", "002002030036951", SubSystemType.FORM), ruleInfoId);
                throw new KDException("RuleInfo", msg);
            }
            return this.RFormatRuleInfo(ruleInfo);
        }

        /// <summary>
        /// 根據數據標識查詢
        /// </summary>
        /// <param name="ruleInfoId"></param>
        /// <returns></returns>
        private string GetRuleInfoById(int ruleInfoId)
        {
            string ruleInfo = string.Empty;
            string sql = @"select FRuleId,FSFormId,FSFieldKey,FTControlKey,FRWay from t_BF_Snap_RuleInfo where FRuleInfoId=@FRuleInfoId ";
            var parms = new List<SqlParam>();
            parms.Add(new SqlParam("@FRuleInfoId", KDDbType.Int32, ruleInfoId));

            using (var reader = DBUtils.ExecuteReader(this._cxt, sql, parms))
            {
                // Only the first matching record is used; it is cached under the id and returned.
                while (reader.Read())
                {
                    string ruleId = ObjectUtils.Object2String(reader["FRuleId"]);
                    string sFormId = ObjectUtils.Object2String(reader["FSFormId"]);
                    string sFieldKey = ObjectUtils.Object2String(reader["FSFieldKey"]);
                    string tControlKey = ObjectUtils.Object2String(reader["FTControlKey"]);
                    string rWay = ObjectUtils.Object2String(reader["FRWay"]);
                    ruleInfo = this.FormatRuleInfo(ruleId, sFormId, sFieldKey, tControlKey, rWay);
                    this._dicRuleInfo[ruleInfoId] = ruleInfo;
                    return ruleInfo;
                }
            }
            return ruleInfo;
        }

        /// <summary>
        /// 取得数据存储規則信息
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        private int GetRuleInfoId(WRule<T> rule)
        {
            string ruleInfo = this.CastRuleToRuleInfo(rule);

            // Reverse lookup by the full string, ignoring case; 0 from FirstOrDefault means not
            // cached.
            int ruleInfoId = this._dicRuleInfo.Where(x => x.Value.EqualsIgnoreCase(ruleInfo)).Select(x => x.Key).FirstOrDefault();

            if (ruleInfoId != 0)
            {
                return ruleInfoId;
            }
            ruleInfoId = this.GetRuleInfoIdInDB(ruleInfo);
            return ruleInfoId;

        }

        /// <summary>
        /// 根据数据库存储索引取数据
        /// </summary>
        /// <param name="ruleInfo"></param>
        /// <returns></returns>
        private int GetRuleInfoIdInDB(string ruleInfo)
        {
            //查缓存库
            int ruleInfoId = 0;
            var infos = this.RFormatRuleInfo(ruleInfo);
            // The query narrows by rule id and source form; field key, control key and way are
            // compared in code, ignoring case.
            string sql = @"select FRuleInfoId,FSFieldKey ,FTControlKey,FRWay from t_BF_Snap_RuleInfo
                        where FRuleId=@FRuleId and FSFormId=@FSFormId  ";
            var parms = new List<SqlParam>();
            parms.Add(new SqlParam("@FRuleId", KDDbType.AnsiString, infos[0]));
            parms.Add(new SqlParam("@FSFormId", KDDbType.AnsiString, infos[1]));

            using (System.Data.IDataReader reader = DBUtils.ExecuteReader(this._cxt, sql, parms))
            {
                while (reader.Read())
                {
                    if (ObjectUtils.Object2String(reader["FSFieldKey"]).EqualsIgnoreCase(infos[2])
                        && ObjectUtils.Object2String(reader["FTControlKey"]).EqualsIgnoreCase(infos[3])
                        && ObjectUtils.Object2String(reader["FRWay"]).EqualsIgnoreCase(infos[4])
                    )
                    {
                        ruleInfoId = int.Parse(reader["FRuleInfoId"].ToString());
                        this._dicRuleInfo[ruleInfoId] = ruleInfo;
                        return ruleInfoId;
                    }
                }
            }
            // No stored match: a new id is taken from the sequence and a new record inserted.
            lock (_lockObj)
            {
                ruleInfoId = SequenceHelper.GetRuleInfoequence2(this._cxt, 1).First();
            }

            using (KDTransactionScope tx = new KDTransactionScope(TransactionScopeOption.Required))
            {
                sql = @"insert into t_BF_Snap_RuleInfo 
                  (FRuleInfoId,FRuleId,FSFormId,FSFieldKey,FTControlKey,FRWay) 
                  values(@FRuleInfoId,@FRuleId,@FSFormId,@FSFieldKey,@FTControlKey,@FRWay);";
                parms.Clear();
                parms.Add(new SqlParam("@FRuleInfoId", KDDbType.Int32, ruleInfoId));
                parms.Add(new SqlParam("@FRuleId", KDDbType.AnsiString, infos[0]));
                parms.Add(new SqlParam("@FSFormId", KDDbType.AnsiString, infos[1]));
                parms.Add(new SqlParam("@FSFieldKey", KDDbType.AnsiString, infos[2]));
                parms.Add(new SqlParam("@FTControlKey", KDDbType.AnsiString, infos[3]));
                parms.Add(new SqlParam("@FRWay", KDDbType.AnsiString, infos[4]));

                DBUtils.Execute(this._cxt, sql, parms);
                tx.Complete();
            }
            // Cached after the insert so later rules with the same info skip the database.
            this._dicRuleInfo[ruleInfoId] = ruleInfo;
            return ruleInfoId;
        }

        /// <summary>
        /// 将规则转换为规则单据索引
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        private string CastRuleToRuleInfo(WRule<T> rule)
        {
            ////Id
            string ruleId = rule.Id == null ? "" : rule.Id.Trim();
            //source form
            string sFormId = rule.SForm == null ? "" : rule.SForm.Trim();
            //source field key
            string sFieldKey = rule.SFld == null ? "" : rule.SFld.Trim();
            //target control key
            string tControlkey = rule.TFld == null ? "" : rule.TFld.Trim();
            //取值方式
            int WT = rule.WT;

            // The way number is stored as text, e.g. 2 becomes "2", and read back by
            // CastRuleInfoToRule.
            string ruleInfo = this.FormatRuleInfo(ruleId, sFormId, sFieldKey, tControlkey, WT.ToString());
            return ruleInfo;
        }

        /// <summary>
        /// 将规则单据索引赋值到规则对象中
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="infos"></param>
        private void CastRuleInfoToRule(WRule<T> rule, string[] infos)
        {
            rule.Id = infos[0];
            rule.SForm = infos[1];
            rule.SFld = infos[2];
            rule.TFld = infos[3];
            // Parts by position: [0] rule id, [1] source form, [2] source field, [3] target field,
            // [4] way.
            rule.WT = Util.ObjectUtils.Object2Int(infos[4]);
        }


        /// <summary>
        /// 对单据索引按分割字符串拼接插入数据库
        /// </summary>
        /// <param name="ruleId"></param>
        /// <param name="sFormId"></param>
        /// <param name="sFieldKey"></param>
        /// <param name="tControlkey"></param>
        /// <param name="rWay"></param>
        /// <returns></returns>
        private string FormatRuleInfo(string ruleId, string sFormId, string sFieldKey, string tControlkey, string rWay)
        {
            // Same five-part, "$%$"-joined layout as FormatBillInfo, in the order RFormatRuleInfo
            // and CastRuleInfoToRule read it.
            return string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}", this._splitStr, ruleId, sFormId, sFieldKey, tControlkey, rWay);
        }

        /// <summary>
        /// 对单据索引按分割字符串拼接之前逆向逻辑
        /// </summary>
        /// <param name="ruleInfo"></param>
        /// <returns></returns>
        private string[] RFormatRuleInfo(string ruleInfo)
        {
            // Empty parts are kept so each field stays at its position.
            return ruleInfo.Split(new string[] { this._splitStr }, StringSplitOptions.None);
        }

        #endregion

        #region 取考量值集合
        /// <summary>
        /// 格式化考量值
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private string FormatTakeValue(Row<T> row)
        {
            // No amounts gives an empty string, which matches the empty field-pair part of the
            // bill info.
            if (row.SAmounts.Count == 0)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (var takeInfoItem in row.SAmounts)
            {
                // Each value gets a leading ';' and the first one is dropped below, e.g. 10 and
                // 2.5 give ";10;2.5" and then "10;2.5".
                sb.Append(";" + takeInfoItem.Val);
            }
            return sb.ToString().Substring(1);
        }

        private string[] RFormatTakeValue(string takeValues)
        {
            // Parts line up by index with the field pairs from RFormatTakeInfo.
            return takeValues.Split(new char[] { ';' });
        }
        #endregion

        #region 取考量

        /// <summary>
        /// 格式化考量值
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private string FormatTakeInfo(Row<T> row)
        {
            // No amounts gives an empty field-pair part, so CreateSheet restores no amounts for
            // this row.
            if (row.SAmounts.Count == 0)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (var takeInfoItem in row.SAmounts)
            {
                // Each pair is "SFld&TFld", in the same order FormatTakeValue writes the values,
                // so index i of one matches index i of the other.
                sb.Append(";" + takeInfoItem.SFld + "&" + takeInfoItem.TFld);
            }
            return sb.ToString().Substring(1);
        }

        /// <summary>
        /// 反格式化考量值
        /// </summary>
        /// <param name="takeInfo"></param>
        /// <returns></returns>
        private string[] RFormatTakeInfo(string takeInfo)
        {
            // Splits the field-pair list into "SFld&TFld" items.
            return takeInfo.Split(new char[] { ';' });
        }
        private string[] RFormatTakeInfoItem(string takeInfoItem)
        {
            // Splits one item into source and target field.
            return takeInfoItem.Split(new char[] { '&' });
        }
        #endregion

        #region 格式化规则执行
        /// <summary>
        /// When the single source row has the same table and entity id as the row's source, only
        /// the value is stored, for example "12.5". Otherwise the table and entity id come first, for example
        /// "T_X;1001;12.5". RFormatRValueInfo tells the two forms apart by the ';'.
        /// </summary>
        private string FormatRValueInfo(WRule<T> rule, Row<T> sRow)
        {
            // Only the first source row is used; callers use this only when there is exactly one.
            string val = Convert.ToString(rule.SRs[0].Val);
            {
                // Table names are compared with ==, which is case-sensitive; a match stores the
                // value alone.
                if (rule.SRs[0].SId.Tbl == sRow.SId.Tbl && rule.SRs[0].SId.EId == sRow.SId.EId)
                {
                    return val;
                }
                string tbl = rule.SRs[0].SId.Tbl;
                string eId = rule.SRs[0].SId.EId.ToString();
                return tbl + ";" + eId + ";" + val;
            }
        }
        #endregion

        #region 反格式化规则执行
        private string[] RFormatRValueInfo(Row<T> sRow, string rValueInfo)
        {
            string[] rValues = new string[3];

            // A ';' after the first character means the full "table;id;value" form, split into
            // three parts.
            if (rValueInfo.IndexOf(";") > 0)
            {
                rValues = rValueInfo.Split(new char[] { ';' });
                return rValues;
            }

            // Value-only form: table and entity id come from the row's source, as FormatRValueInfo
            // dropped them.
            rValues[0] = sRow.SId.Tbl;
            rValues[1] = sRow.SId.EId.ToString();
            rValues[2] = rValueInfo;
            return rValues;
        }
        #endregion

        /// <summary>
        /// WriteBackOperation 转换rowType中CurOper,HisOper存储;
        /// flow服务中WriteBackOperation没有删除及无操作符，故对应关系为：
        /// 存储1号位为保存操作；2为审核。
        /// </summary>
        /// <param name="oper"></param>
        /// <returns></returns>
        private string MapROper(string oper)
        {
            string res = string.Empty;
            // Null or whitespace maps to "".
            if (string.IsNullOrWhiteSpace(oper))
            {
                return res;
            }
            {
                // Case-insensitive: "save" gives "1", "AUDIT" gives "2", any other name gives "".
                res = oper.EqualsIgnoreCase(_save) ? "1" : (oper.EqualsIgnoreCase(_audit) ? "2" : string.Empty);
                return res;
            }
        }

        private string GetROper(string opEnum)
        {
            string op = string.Empty;
            if (string.IsNullOrWhiteSpace(opEnum))
            {
                return op;
            }
            {
                // Exact text match: "1" gives Save, "2" gives Audit, anything else "".
                op = opEnum == "1" ? _save : (opEnum == "2" ? _audit : "");
                return op;
            }
        }

    }
}
