/*
 * Collects diagnostic messages about write-back rules during one operation and writes them as rows
 * of T_BF_WBLOG. Init has to run first: it reads the system parameters that turn logging on and
 * pick which rule ids to watch, and records the operation, time and sheets. Callers then register
 * rules with the first AddWBRuleInfo overload and add rule, row and source-value messages. These
 * are kept in nested dictionaries keyed by rule id, target row key and source row key. FinishLog
 * turns them into one table row per source entry, assigns ids from a sequence and bulk inserts the
 * rows in a queued task.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    class WriteBackLogHelper
    {
        /// <summary>
        /// Rule-level data: the rule element that AddRow reads, and messages that apply to every
        /// row logged under the rule.
        /// </summary>
        private class WriteBackRuleInfo
        {
            public WriteBackRuleElement Rule { get; set; }
            public List<string> LstMsg = new List<string>();
        }

        /// <summary>
        /// Record for one target row. LstRowMsg holds messages not tied to a source row;
        /// DicValueMsg holds messages per source row keyed by its CId, and each of its entries
        /// becomes its own log row.
        /// </summary>
        private class WriteBackLog
        {
            public string SheetId = string.Empty;
            public bool IsWriteBack;
            public List<string> LstRowMsg = new List<string>();
            public Dictionary<string, List<string>> DicValueMsg = new Dictionary<string, List<string>>();
        }


        /// <summary>
        /// Rule ids to watch, filled by GetSysConfig with at most 10 entries; while it is empty no
        /// rule gets registered and the add methods record nothing.
        /// </summary>
        private List<string> _wbRuleLst = new List<string>(); 
        /// <summary>
        /// Operation and time messages from AddWBInfo; they come first in the FWBINFO text of every
        /// log row.
        /// </summary>
        private List<string> _lstWBInfo = new List<string>(); 
        private List<string> _lstBillInfo = new List<string>();
        private Dictionary<string, WriteBackRuleInfo> _dicRuleInfo = new Dictionary<string, WriteBackRuleInfo>();

        /// <summary>
        /// Rule id, then target row key, then log record; FinishLog writes only what is stored
        /// here.
        /// </summary>
        private Dictionary<string, Dictionary<string, WriteBackLog>> _dicRuleRowInfo = new Dictionary<string, Dictionary<string, WriteBackLog>>();

        private Sheets<Id> _sheets = new Sheets<Id>();
        private bool _enabledLog = false;

        public void Init(Context ctx, WriteBackOpType opType, Sheets<Id> sheets) {
            GetSysConfig(ctx);
            AddWBInfo(opType.ToString(), sheets);
        }

        /// <summary>
        /// 记录反写规则信息。
        /// </summary>
        /// <param name="rule"></param>
        public void AddWBRuleInfo(WriteBackRuleElement rule) {
            // Registers only rules named in the configuration. An existing entry is reused, so
            // messages already added through the string overload are kept when the rule element
            // arrives.
            if (_wbRuleLst.Contains(rule.Id))
            {
                WriteBackRuleInfo info = _dicRuleInfo.ContainsKey(rule.Id) ? _dicRuleInfo[rule.Id] : new WriteBackRuleInfo();

                info.Rule = rule;
                _dicRuleInfo[rule.Id] = info;
            }
        }

        //添加反写规则的信息。
        public void AddWBRuleInfo(string ruleId,WBMsgType msgType,object msgValue) {
            // This overload may create an entry with no rule element. AddRow later reads
            // ruleInfo.Rule, so a rule that reaches FinishLog needs its element set through the
            // other overload.
            if (_wbRuleLst.Contains(ruleId))
            {
                WriteBackRuleInfo info = _dicRuleInfo.ContainsKey(ruleId) ? _dicRuleInfo[ruleId] : new WriteBackRuleInfo();
                string msgStr = FormatMsg(msgType, msgValue);
                info.LstMsg.Add(msgStr);
                _dicRuleInfo[ruleId] = info;
            }
        }

        public void AddWBRowInfo(string ruleId,Row<Id> row, WBMsgType msgType, object msgValue, WSRow<Id> wsRow = null)
        {
            // Row messages are kept only for rules already in _dicRuleInfo, which requires logging
            // to be on and the rule to be configured.
            if (_dicRuleInfo.ContainsKey(ruleId)) {
                Dictionary<string, WriteBackLog> dicRow;
                if (_dicRuleRowInfo.ContainsKey(ruleId))
                {
                    dicRow = _dicRuleRowInfo[ruleId];
                }
                else {
                    dicRow = new Dictionary<string, WriteBackLog>();
                    _dicRuleRowInfo[ruleId] = dicRow;
                }

                // The key is the row's CId, plus a comma and the source row's CId when a source
                // exists, so the same target row reached from different sources gets separate
                // records.
                string tKey = row.Id.CId;
                if (row.SId != null) {
                    tKey += "," + row.SId.CId;
                }

                WriteBackLog wbLog;
                if (dicRow.ContainsKey(tKey))
                {
                    wbLog = dicRow[tKey];
                }
                else {
                    wbLog = new WriteBackLog();
                    dicRow[tKey] = wbLog;
                }

                // With no source row the message goes to the row list. With one, it is filed under
                // the source's CId, and only these source-keyed messages feed FWBVALUE in AddRow.
                if (wsRow == null)
                {
                    string msgStr = FormatMsg(msgType, msgValue);
                    wbLog.LstRowMsg.Add(msgStr);
                }
                else {
                    string sKey = wsRow.SId.CId;
                    List<string> dicValue;
                    if (wbLog.DicValueMsg.ContainsKey(sKey))
                    {
                        dicValue = wbLog.DicValueMsg[sKey];
                    }
                    else {
                        dicValue = new List<string>();
                        wbLog.DicValueMsg[sKey] = dicValue;
                    }
                    string msgStr = FormatMsg(msgType, msgValue);
                    dicValue.Add(msgStr);
                }

                // The sheet is looked up on the first message for the row; an empty result is
                // retried on the next message.
                if (wbLog.SheetId == string.Empty)
                {
                    wbLog.SheetId = GetSheetId(row);
                }

                // Boolean.TryParse sets IsWriteBack to false when the value does not parse, so
                // each lastCanWriteBack message overwrites the earlier result.
                if (msgType == WBMsgType.lastCanWriteBack)
                {
                    Boolean.TryParse(ObjectUtils.Object2String(msgValue), out wbLog.IsWriteBack);
                }
            }
        }

        #region 反写历史值
        /// <summary>
        /// Logs every source value of each rule on the given row as a history message under that
        /// source's CId; rules whose SRs is null are skipped.
        /// </summary>
        public void AddHistoryInfo(Row<Id> hisRowId) {
            if (!_enabledLog) {
                return;
            }
            foreach (WRule<Id> wRe in hisRowId.WRules)
            {
                if (wRe.SRs != null)
                {
                    foreach (WSRow<Id> wsRow in wRe.SRs)
                    {
                        AddWBRowInfo(wRe.Id, wRe.Row, WBMsgType.historyValue, wsRow.Val, wsRow);
                    }
                }
            }
        }
        #endregion

        public void FinishLog(Context ctx) {
            // Nothing is queued when no row message was recorded, even if rule messages exist.
            if (_dicRuleRowInfo.Count == 0) {
                return;
            }

            // The table is built, keyed and inserted inside the queued delegate; the second
            // delegate gets the result and logs the exception when the task failed.
            MainWorker.QuequeTask(ctx, delegate
            {
                DataTable wbLogTable = GetWBLogTable();

                foreach (var item in _dicRuleRowInfo)
                {
                    // The key is present, because AddWBRowInfo only creates entries for rule ids
                    // that are already in _dicRuleInfo.
                    WriteBackRuleInfo info = _dicRuleInfo[item.Key];
            
                    foreach (var wRow in item.Value)
                    {
                        WriteBackLog WBLog = wRow.Value;

                        bool hasRValue = false;
                        // Writes one log row per source entry. A target row with no source entries
                        // still gets one row, with an empty source key and no value messages; two
                        // sources give two rows that share the same row messages.
                        foreach (KeyValuePair<string, List<string>> wSRow in WBLog.DicValueMsg)
                        {
                            hasRValue = true;
                            AddRow(wbLogTable, ctx, info, WBLog, wRow.Key, wSRow.Key, wSRow.Value);
                        }

                        if (!hasRValue)
                        {
                            AddRow(wbLogTable, ctx, info, WBLog, wRow.Key, "", new List<string>());
                        }
                    }
                }

                // Ids are assigned after all rows exist, so a single sequence request covers the
                // whole table.
                SetPkValue(ctx, wbLogTable);
                DBUtils.BulkInserts(ctx, wbLogTable);
            }, delegate(AsynResult ar)
            {
                if (!ar.Success && ar.Exception != null)
                {
                    Logger.Error("反写日志", "反写日志出错。", ar.Exception);
                }
            });
        }

        private string GetSheetId(Row<Id> row) {
            // With exactly one sheet its id is returned without checking the row. Otherwise the
            // first sheet that contains the row wins, and an empty string means no sheet matched.
            if (_sheets.Count == 1)
            {
                return _sheets[0].Id;
            }

            foreach (Sheet<Id> oKey in _sheets)
            {
                if (oKey.Rows.Contains(row))
                {
                    return oKey.Id;
                }
            }
            return string.Empty;
        }

        private string FormatMsg(WBMsgType msgType, object msgValue)
        {
            // Strings that parse as decimal are rewritten with the g0 format before the label is
            // added; values that do not parse, such as True or a date, stay as they are.
            string msgStr = ObjectUtils.Object2String(msgValue);

            decimal decVal = 0M;
            if (decimal.TryParse(msgStr,out decVal)) {
                msgStr = decVal.ToString("g0");
            }

            switch (msgType)
            {
                case WBMsgType.wBoperation:
                    msgStr = string.Format("操作{0}", msgStr);
                    break;
                case WBMsgType.wBTime:
                    msgStr = string.Format("时间{0}", msgStr);
                    break;
                case WBMsgType.statusNormal:
                    msgStr = string.Format("状态{0}", msgStr);
                    break;
                case WBMsgType.conditionValue:
                    msgStr = string.Format("反写条件值{0}", msgStr);
                    break;
                case WBMsgType.expValue:
                    msgStr = string.Format("反写表达式值{0}", msgStr);
                    break;
                case WBMsgType.sTableNameAndId:
                    msgStr = string.Format("直接源单{0}", msgStr);
                    break;
                case WBMsgType.sTrueTableNameAndId:
                    msgStr = string.Format("实际源单{0}", msgStr);
                    break;
                case WBMsgType.sFieldName:
                    msgStr = string.Format("被反写字段:{0}", msgStr);
                    break;
                case WBMsgType.tTableNameAndId:
                    msgStr = string.Format("本单{0}",  msgStr);
                    break;
                case WBMsgType.canWriteBack:
                    msgStr = string.Format("能否反写{0}", msgStr);
                    break;
                // AddRow looks for this exact label to fill FWBVALUE, so changing the text here
                // breaks that lookup.
                case WBMsgType.actualValue:
                    msgStr = string.Format("最终反写值{0}", msgStr);
                    break;
                case WBMsgType.sFieldBeforeValue:
                    msgStr = string.Format("反写前值{0}", msgStr);
                    break;
                case WBMsgType.sFieldAfterValue:
                    msgStr = string.Format("反写后值{0}", msgStr);
                    break;
                case WBMsgType.lastCanWriteBack:
                    msgStr = string.Format("最终是否反写{0}", msgStr);
                    break;
                case WBMsgType.historyValue:
                    msgStr = string.Format("历史反写值{0}", msgStr);
                    break;
                case WBMsgType.tBillNo:
                    msgStr = string.Format("本单编号{0}", msgStr);
                    break;
                case WBMsgType.afterCommitAmountValue:
                    msgStr = string.Format("AfterCommit事件后值{0}", msgStr);
                    break;
                case WBMsgType.closeControl:
                    msgStr = string.Format("关闭控制未处理：{0}", msgStr);
                    break;
                case WBMsgType.closeRow:
                    msgStr = string.Format("行状态：{0}", msgStr);
                    break;
                case WBMsgType.closeBill:
                    msgStr = string.Format("整单状态：{0}", msgStr);
                    break;
                case WBMsgType.excessCheckControl:
                    msgStr = string.Format("超额检查未处理：{0}", msgStr);
                    break;
                case WBMsgType.excessCheckLogic:
                    msgStr = string.Format("是否超额：{0}", msgStr);
                    break;
                case WBMsgType.unitTransControl:
                    msgStr = string.Format("单位换算未处理：{0}", msgStr);
                    break;
                case WBMsgType.unitTransLogic:
                    msgStr = string.Format("单位换算字段：{0}", msgStr);
                    break;
                // Message types with no label come back as the plain string.
                default:
                    break;
            }

            return msgStr;
        }

        private void GetSysConfig(Context ctx)
        {
            var service = ServiceFactory.GetService<ISystemParameterService>(ctx);
            // A missing FChkEnabled parameter leaves logging off, and so does a false value; the
            // rule ids are read only when it converts to true.
            object isEable = service.GetParamter(ctx, 0, 0, "BF_SystemParameter", "FChkEnabled");
            if (isEable == null)
            {
                return;
            }

            _enabledLog = Convert.ToBoolean(isEable);
            if (_enabledLog)
            {
                DynamicObjectCollection entryColl = service.GetParamter(ctx, 0, 0, "BF_SystemParameter", "WBLogEntity") as DynamicObjectCollection;
                if (entryColl == null)
                {
                    return;
                }

                // roleCount starts at 1 and rises with each new id, and the loop stops once it
                // exceeds 10, so at most 10 distinct non-blank ids are kept; duplicates and blank
                // ids are not counted.
                int roleCount = 1;
                foreach (DynamicObject oKey in entryColl)
                {
                    string ruleId = ObjectUtils.Object2String(oKey["FWBRule_Id"]);
                    if (!_wbRuleLst.Contains(ruleId) && !string.IsNullOrWhiteSpace(ruleId))
                    {
                        _wbRuleLst.Add(ruleId);

                        roleCount++;
                    }

                    if (roleCount > 10)
                    {
                        break;
                    }
                }
            }
        }

        private void AddWBInfo(string msg, Sheets<Id> sheets)
        {
            if (!_enabledLog)
            {
                return;
            }

            // The operation and the Init time are recorded once per helper and repeated in the
            // FWBINFO of every row.
            string msgStr = FormatMsg(WBMsgType.wBoperation, msg);
            _lstWBInfo.Add(msgStr);

            msgStr = FormatMsg(WBMsgType.wBTime, DateTime.Now.ToString());
            _lstWBInfo.Add(msgStr);

            // A null sheets argument keeps the empty default, so GetSheetId finds no sheet and
            // SheetId stays empty.
            if (sheets != null)
            {
                _sheets = sheets;
                foreach (var sheet in _sheets)
                {
                    _lstBillInfo.Add(sheet.Id);
                }
            }
        }

        /// <summary>
        /// Requests as many ids from the T_BF_WBLOG sequence as the table has rows and assigns them
        /// in row order.
        /// </summary>
        private void SetPkValue(Context ctx, DataTable tb)
        {
            var seqReader = new SequenceReader(ctx);
            var seqIds = seqReader.GetSequence<long>("T_BF_WBLOG", tb.Rows.Count).ToList();
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                tb.Rows[i]["FID"] = seqIds[i];
            }
        }

        /// <summary>
        /// Fills one log row. The row is added to the table before its fields are set. Every column
        /// named here has to exist in GetWBLogTable, because setting an unknown column on a DataRow
        /// throws.
        /// </summary>
        private void AddRow(DataTable WBTable, Context ctx, WriteBackRuleInfo ruleInfo, WriteBackLog wbLog, string tKey, string sKey, List<string> lstMsg)
        {
            DataRow nRow = WBTable.NewRow();
            WBTable.Rows.Add(nRow);

            nRow["FUSERID"] = ctx.UserId;
            nRow["FUSERNAME"] = ctx.UserName;
            nRow["FCREATETIME"] = DateTime.Now.ToString();
            nRow["FRULEID"] = ruleInfo.Rule.Id;
            nRow["FRULENAME"] = ruleInfo.Rule.Name.ToString();
            nRow["FSOURCEFORMID"] = ruleInfo.Rule.SourceFormId;
            nRow["FTARGETFORMID"] = ruleInfo.Rule.TargetFormId;
            nRow["FSHEETID"] = wbLog.SheetId;
            nRow["FTTBNAMEANDID"] = tKey;
            nRow["FSTBNAMEANDID"] = sKey;
            nRow["FISWRITEBACK"] = wbLog.IsWriteBack;

            // FWBVALUE is set only for rows that were written back and whose source messages
            // include a final value. The label is stripped and the rest is cut to 50 characters,
            // so a 60-character value keeps its first 50.
            if (wbLog.IsWriteBack && lstMsg != null && lstMsg.Count > 0)
            {
                string wbValue = lstMsg.FirstOrDefault(x => x.StartsWith("最终反写值"));
                if (!string.IsNullOrWhiteSpace(wbValue))
                {
                    string value = wbValue.Replace("最终反写值", "");

                    if (value.Length > 50)
                    {
                        value = value.Substring(0, 50);
                    }
                    nRow["FWBVALUE"] = value;
                }
            }

            // FWBINFO lists the operation-level, rule-level, row-level and source-level messages
            // in that order, joined with commas and cut to 1000 characters, so the last messages
            // are the ones dropped from long logs.
            List<string> tmpLst = new List<string>();
            tmpLst.AddRange(_lstWBInfo);
            tmpLst.AddRange(ruleInfo.LstMsg);
            tmpLst.AddRange(wbLog.LstRowMsg);
            tmpLst.AddRange(lstMsg);

            string wbInfo = string.Join(",", tmpLst);
            if (wbInfo.Length > 1000)
            {
                wbInfo = wbInfo.Substring(0, 1000);
            }
            nRow["FWBINFO"] = wbInfo;
        }

        /// <summary>
        /// Schema of the log table; FID stays empty until SetPkValue fills it.
        /// </summary>
        private DataTable GetWBLogTable()
        {
            DataTable dt = new DataTable("T_BF_WBLOG");
            DataColumn dc;

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FRULEID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FRULENAME";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FSOURCEFORMID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FTARGETFORMID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FSHEETID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FTTBNAMEANDID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FSTBNAMEANDID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FISWRITEBACK";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FWBVALUE";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FWBINFO";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int64");
            dc.ColumnName = "FUSERID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "FUSERNAME";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.DateTime");
            dc.ColumnName = "FCREATETIME";
            dt.Columns.Add(dc);

            return dt;
        }
    }
}
