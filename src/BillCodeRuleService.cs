/*
 * Generates, repairs and records bill numbers from the code rules configured for a form. Rule rows
 * read through BillCodeRuleHelper become a CodeRuleSeqProject: a number template (NumberValue)
 * containing a placeholder, plus a by-value (FlowCodeByValue) that keeps a separate sequence per
 * value. A flow number is formatted into that placeholder. Freed flow numbers are kept in
 * T_BAS_BILLNOREPAIRSOURCE, where status '0' marks a free row and '1' a claimed one. RecoverBillNo
 * frees numbers, and the repair paths claim the lowest free one before asking for a new number.
 * Each constructor loads per-database plug-in types into a shared static map, and Businessinfo
 * must be set before most public methods run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Transactions;
using Kingdee.BOS.App.Core.BillCodeRule;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CodeRule;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.BusinessEntity.BillType;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Objects.BillCodeRule;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 编码规则相关WCF服务实现类
    /// </summary>
    public class BillCodeRuleService : AppServerObject
    {
        /// <summary>
        /// 用于禁用重复编码检验的键
        /// </summary>
        public const string ValidateRepeatDisabledKey = "ValidateRepeatDisabled";

        /// <summary>
        /// 创建时就占用的编码
        /// </summary>
        public const int CODEWHENCREATE = 0;
        /// <summary>
        /// 保存时占用的编码
        /// </summary>
        public const int CODEWHENSAVE = 1;

        /// <summary>
        /// 默认编码
        /// </summary>
        private const string DEFAULTBILLNO = "X#$L!5)7@9*B";

        /// <summary>
        /// The cache region and key under which the plug-in map is stored. The first CacheUtil
        /// argument is the database id, so each database gets its own cached copy.
        /// </summary>
        private const string PlugInCacheRegion = "BillCodeRuleService";

        /// <summary>
        /// There is a single key because the whole outer map is stored as one cache value.
        /// LoadPlugIn reads it back with the same region, key and database id.
        /// </summary>
        private const string PlugInCacheKey = "AllRuleId";

        /// <summary>
        /// 缓存每种数据库里拥有插件的RuleId 和 类型
        /// </summary>
        internal static ConcurrentDictionary<string, ConcurrentDictionary<string, Type>> billCodePlugIn; // <数据库, <RuleId, 类型>>

        /// <summary>
        /// This is the localized hint shown in place of a number that will be assigned on save.
        /// Both BillNoInfo builders set it as EmptyTip whenever a slot holds DEFAULTBILLNO, and
        /// they leave BillNo empty in that case.
        /// </summary>
        private static string SAVECREATETIP
        {
            get
            {
                return ResManager.LoadKDString("保存时自动生成", "002002030001714", SubSystemType.BASE);
            }
        }

        /// <summary>
        /// Metadata of the form whose numbers are produced. Most methods read the form, the bill
        /// number field and the bill type field from it. The one-argument constructor leaves it
        /// null, so callers must assign it before using those methods.
        /// </summary>
        public Kingdee.BOS.Core.Metadata.BusinessInfo Businessinfo { get; set; }

        /// <summary>
        /// Fills the shared billCodePlugIn map for the current database. Management sites return
        /// immediately and leave the map untouched. A cached map is adopted as it is. Otherwise
        /// each row of T_BAS_BILLCODERULEPLUGIN whose class name resolves to a Type is stored under
        /// its rule id, and the result is cached. Plug-in lookups elsewhere index this map by
        /// database id and rule id.
        /// </summary>
        private void LoadPlugIn()
        {
            bool isManageSite = KDConfiguration.Current.IsManagementSite;
            string dbId = this.Context.DBId;

            if (isManageSite)
                return;

            // A cache hit replaces the static field itself. The as-cast yields null if the cached
            // object is of another type, and the method then returns without rebuilding.
            object cacheObject = CacheUtil.GetCache(dbId, PlugInCacheRegion, PlugInCacheKey);
            if (cacheObject != null)
            {
                billCodePlugIn = cacheObject as ConcurrentDictionary<string, ConcurrentDictionary<string, Type>>;
                return;
            }

            // The outer map is created lazily. It is shared by all instances, and each database
            // writes only its own inner entry.
            if (billCodePlugIn == null)
            {
                billCodePlugIn = new ConcurrentDictionary<string, ConcurrentDictionary<string, Type>>();
            }

            // Without the plug-in table, the database gets an empty inner map and the method
            // returns before SetCache. The table check therefore runs again on the next
            // construction.
            if (!DBUtils.IsExistTable(this.Context, "T_BAS_BILLCODERULEPLUGIN"))
            {
                billCodePlugIn[dbId] = new ConcurrentDictionary<string, Type>();
                return;
            }

            ConcurrentDictionary<string, Type> a_billCodePlugIn = new ConcurrentDictionary<string, Type>();
            string sql = "SELECT FRULEID,FCLASSNAME,FSEQLEN FROM T_BAS_BILLCODERULEPLUGIN ";
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sql))
            {
                while (reader.Read())
                {
                    // Class names that do not resolve to a Type are skipped. For a rule id that
                    // appears twice, TryAdd keeps the first row read and ignores the later one.
                    Type type = TypesContainer.GetOrRegister(DBReaderUtils.GetString(reader, "FCLASSNAME"));
                    if (type != null)
                    {
                        string ruleID = DBReaderUtils.GetString(reader, "FRULEID");
                        a_billCodePlugIn.TryAdd(ruleID, type);
                    }
                }
            }
            // The inner map for this database is replaced as a whole, so a rule removed from the
            // table drops out. The complete outer map is then cached under this database's id.
            billCodePlugIn[dbId] = a_billCodePlugIn;

            CacheUtil.SetCache(dbId, PlugInCacheRegion, PlugInCacheKey, billCodePlugIn);
        }

        /// <summary>
        /// Loads plug-ins but leaves Businessinfo unset. Only methods that take everything they
        /// need as parameters work without assigning it afterwards.
        /// </summary>
        public BillCodeRuleService(Kingdee.BOS.Context ctx)
            : base(ctx)
        {
            LoadPlugIn();
        }

        /// <summary>
        /// The usual constructor. It stores the form metadata before LoadPlugIn runs, so every
        /// method can read the bill number field and the rule tables.
        /// </summary>
        public BillCodeRuleService(Kingdee.BOS.Context ctx, BusinessInfo bInfo)
            : base(ctx)
        {
            this.Businessinfo = bInfo;
            LoadPlugIn();
        }

        /// <summary>
        /// Derives the table from entity 0 (the header entity) and the column from the form's bill
        /// number field. It then delegates to the full overload and returns empty when the form has
        /// no bill number field.
        /// </summary>
        public string GetNextBillNoByRepair(DynamicObject[] dataEntities, string ruleID, List<string> lstOriBillNo)
        {
            string formTableName = Businessinfo.GetEntity(0).TableName;
            Field field = Businessinfo.GetBillNoField();
            if (field == null)
            {
                return string.Empty;
            }
            return GetNextBillNoByRepair(dataEntities, ruleID, lstOriBillNo, field.FieldName, formTableName);
        }

        /// <summary>
        /// Repair number for a manual request, driven by the first entity only. The current maximum
        /// flow number and the rule project feed ComputeRepairFlowNo. That helper returns candidate
        /// gap numbers found in the given table column. A configured plug-in decides the result
        /// itself. Otherwise the first formatted candidate not already in lstOriBillNo is returned
        /// and recorded as used.
        /// </summary>
        public string GetNextBillNoByRepair(DynamicObject[] dataEntities, string ruleID, List<string> lstOriBillNo, string billNoFieldName, string tableName)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(billNoFieldName) ||
                ObjectUtils.IsNullOrEmptyOrWhiteSpace(tableName))
            {
                return string.Empty;
            }
            // Only the first entity determines the by-value and the template. An empty array
            // throws here.
            DynamicObject dataobj = dataEntities[0];
            CodeRuleSeqProject project = BillCodeRuleHelper.CreateCodeRuleSeqProject(this.Context, Businessinfo, dataobj, ruleID);
            if (project == null)
            {
                return string.Empty;
            }
            if (lstOriBillNo == null)
                lstOriBillNo = new List<string>();
            // The current maximum bounds the search for unused flow numbers below it.
            decimal maxFlowNoNum = BillCodeRuleHelper.GetMaxFlowNoNum(Context, project);
            // One more candidate than the caller already holds is requested, so at least one can
            // survive the exclusion below. For example, with two original numbers newCodeCount is
            // 3; with none it stays 1.
            int newCodeCount = 1;
            if (lstOriBillNo.Count > 0)
            {
                newCodeCount = lstOriBillNo.Count + 1;
            }
            List<decimal> repairFlowNos = BillCodeRuleHelper.ComputeRepairFlowNo(
                                          Context, maxFlowNoNum, newCodeCount, project, billNoFieldName, tableName);
            if (repairFlowNos.Count == 0)
            {
                return string.Empty;
            }

            // The plug-in path uses repairFlowNos only to decide whether any gap exists. The
            // number returned is whatever GetManualRepairBillNo produces for this rule and
            // by-value.
            if (BillCodeRuleHelper.IsExistsPlugIn(this.Context.DBId, project.RuleID))
            {
                Type type = billCodePlugIn[this.Context.DBId][project.RuleID];
                AbstractBillCodeRulePlugIn plugin = BillCodeRuleHelper.GetBillCodePlugIn(this.Context, project.RuleID, type);
                BillCodeRuleSetArgs args = new BillCodeRuleSetArgs(Context)
                {
                    Businessinfo = project.Businessinfo,
                    RuleId = project.RuleID,
                    CodeByValue = project.FlowCodeByValue
                };
                return plugin.GetManualRepairBillNo(args);
            }
            else
            {
                // Each candidate is formatted by CreateFlowNo and substituted for the placeholder.
                // If a template read "PO" followed by the placeholder and the formatted flow were
                // "0007", the candidate would be "PO0007".
                List<string> curBillCode = repairFlowNos.Select(flowNo => project.NumberValue.Replace(project.PlaceHolder,
                                                            BillCodeRuleHelper.CreateFlowNo(flowNo, project))).ToList().ToList();
                // Candidates are tried in the order ComputeRepairFlowNo returned them. The first
                // one absent from lstOriBillNo wins.
                for (int i = 0; i < curBillCode.Count; i++)
                {
                    if (!lstOriBillNo.Contains(curBillCode[i]))
                    {
                        // One string is built per flow number, so index i in curBillCode matches
                        // index i in repairFlowNos. The matching flow number is written to the
                        // repair table as used, so the automatic repair paths will not hand it out
                        // again.
                        if (curBillCode.Count == repairFlowNos.Count)
                            UpdateRepairNoResource(repairFlowNos[i], ruleID, project.FlowCodeByValue);
                        return curBillCode[i];
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Repair number for a field other than the bill number field, so no database duplicate
        /// check is made. The template row is refreshed first, then the lowest free repair flow
        /// number is claimed. If its formatted number is in usedNoList, up to 50 further single
        /// claims follow. Each claim sets the row to status '1', so every pass takes the next free
        /// flow number in ascending order.
        /// </summary>
        private string GetOtherFieldRepaireNo(DynamicObject dataobj, List<string> usedNoList, string ruleId)
        {
            // A null list is treated as empty.
            List<string> usedNoTemp = new List<string>();
            if (usedNoList != null)
                usedNoTemp.AddRange(usedNoList);

            CodeRuleSeqProject project = BillCodeRuleHelper.CreateCodeRuleSeqProject(this.Context, Businessinfo, dataobj, ruleId);
            // UpdateBillCode runs before claiming, so the stored template matches the project that
            // formats the claimed number.
            UpdateBillCode(project);
            List<decimal> flowNos = this.GetRepairFlowNos(ruleId, project.FlowCodeByValue, 1);
            string newNo;
            if (flowNos != null && flowNos.Count > 0)
            {
                newNo = CreateBillNo(flowNos[0], project);
                if (!usedNoTemp.Contains(newNo))
                {
                    return newNo;
                }
            }

            // startNum is never changed. Every iteration asks for exactly one row, and progress
            // comes only from earlier rows already being marked used.
            int startNum = 1;
            for (int i = 0; i < 50; i++)
            {
                List<decimal> temp = GetRepairFlowNos(ruleId, project.FlowCodeByValue, startNum);
                // An empty claim means the pool for this rule and by-value is exhausted. The loop
                // stops and the method returns empty.
                if (temp.Count <= 0)
                {
                    break;
                }
                decimal tempFlowNo = temp[0];
                string tempBillNo = CreateBillNo(tempFlowNo, project);
                if (!usedNoTemp.Contains(tempBillNo))
                    return tempBillNo;
            }
            return string.Empty;
        }

        /// <summary>
        /// Automatic repair number for one entity. A plug-in supplies the number when one is
        /// registered. Otherwise the template row is refreshed and the lowest free repair flow
        /// number is claimed. The result is rejected if lstOriBillNo contains it or another saved
        /// bill already uses it. In that case, up to 50 further claims are tried, but plug-in
        /// results are never retried.
        /// </summary>
        public string GetNextBillNoByRepair(DynamicObject dataEntity, string ruleID, List<string> lstOriBillNo)
        {
            CodeRuleSeqProject project = BillCodeRuleHelper.CreateCodeRuleSeqProject(this.Context, Businessinfo, dataEntity, ruleID);
            // Repair rows are keyed by rule and by-value. Without a by-value there is no pool to
            // draw from, so the method returns empty.
            if (project == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(project.FlowCodeByValue))
            {
                return string.Empty;
            }
            string curBillCode = string.Empty;
            bool isReCheckExist = false;
            bool isUserDefined = false;  //自定义编码插件方式

            if (BillCodeRuleHelper.IsExistsPlugIn(this.Context.DBId, project.RuleID))
            {
                Type type = billCodePlugIn[this.Context.DBId][project.RuleID];
                AbstractBillCodeRulePlugIn plugIn = BillCodeRuleHelper.GetBillCodePlugIn(this.Context, project.RuleID, type);
                // A plug-in type that yields no instance leaves curBillCode empty, and the method
                // then returns empty.
                if (plugIn != null)
                {
                    BillCodeRuleSetArgs args = new BillCodeRuleSetArgs(Context)
                    {
                        Businessinfo = project.Businessinfo,
                        RuleId = project.RuleID,
                        CodeByValue = project.FlowCodeByValue
                    };
                    curBillCode = plugIn.GetAutoRepairBillNo(args);
                    isUserDefined = true;
                }
            }
            else
            {
                // The template and code-by data are written first so the T_BAS_BILLCODES row
                // reflects this entity's values. Then the single-number repair overload claims one
                // row.
                UpdateBillCode(project);
                curBillCode = GetNextBillNoByRepair(project);
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(curBillCode))
            {
                return string.Empty;
            }
            // Without a bill number field, isReCheckExist stays false and only lstOriBillNo is
            // consulted.
            Field billNoField = Businessinfo.GetBillNoField();
            if (billNoField != null)
            {
                isReCheckExist = ReCheckExistBillNo(dataEntity, billNoField, curBillCode, project);
            }
            if (!lstOriBillNo.Contains(curBillCode) && !isReCheckExist)
            {
                return curBillCode;
            }
            // Plug-ins have no retry loop. A rejected plug-in number yields empty, and the caller
            // falls back to normal numbering.
            if (isUserDefined)
            {
                return string.Empty;
            }

            int startNum = 1;
            for (int i = 0; i < 50; i++)
            {
                List<decimal> temp = GetRepairFlowNos(ruleID, project.FlowCodeByValue, startNum);
                if (temp.Count <= 0)
                {
                    break;
                }

                decimal tempFlowNo = temp[0];
                string tempBillNo = CreateBillNo(tempFlowNo, project);

                // A candidate must pass both checks: it is not among the numbers already in use
                // for this batch, and no other saved bill has it.
                if (!lstOriBillNo.Contains(tempBillNo)
                    && !ReCheckExistBillNo(dataEntity, billNoField, tempBillNo, project))
                    return tempBillNo;
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取修补号
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public string GetNextBillNoByRepair(CodeRuleSeqProject project)
        {
            // FirstOrDefault gives null, not an empty string, when no free repair row exists.
            // Callers test the result with IsNullOrEmptyOrWhiteSpace, which covers both.
            List<string> repairs = GetNextBillNoByRepair(project, 1);
            return repairs.FirstOrDefault();
        }

        /// <summary>
        /// 获取修补号
        /// </summary>
        /// <param name="project"></param>
        /// <param name="count">修补数量</param>
        /// <returns></returns>
        public List<string> GetNextBillNoByRepair(CodeRuleSeqProject project, int count)
        {
            // Returns at most count numbers, in ascending flow order because the claim query
            // orders by FFLOWNO. The list is shorter, or empty, when fewer free rows exist or the
            // claim fails.
            List<string> repairList = new List<string>();
            string repairNo = string.Empty;
            List<decimal> flowNos = GetRepairFlowNos(project.RuleID, project.FlowCodeByValue, count);
            foreach (var flowNo in flowNos)
            {
                repairNo = CreateBillNo(flowNo, project);
                repairList.Add(repairNo);
            }
            return repairList;
        }

        #region 编码修补记录
        /// <summary>
        /// Claims up to count free repair rows for a rule and by-value and returns their flow
        /// numbers. The UPDATE and the SELECT run in one new transaction so they commit together.
        /// Any exception yields an empty list rather than propagating, so callers simply fall back
        /// to new numbers.
        /// </summary>
        private List<decimal> GetRepairFlowNos(string ruleID, string byValue, int count)
        {
            List<decimal> flowNos = new List<decimal>();
            try
            {
                //用事物处理update和select需要连续做处理
                Guid guid = Guid.NewGuid();
                // A fresh GUID without dashes tags this call's rows. The read-back by FTRACKNO
                // therefore returns only rows this call claimed.
                string trackNo = guid.ToString().Replace("-", "");
                // The subquery picks the lowest free flow numbers for the rule and by-value. The
                // outer FSTATUS='0' test skips any row another session has claimed in the
                // meantime. The count is formatted straight into TOP, so a count of 1 claims at
                // most one row.
                string sql = string.Format(" UPDATE T_BAS_BILLNOREPAIRSOURCE SET FSTATUS='1',FTRACKNO='{0}',FUSETIME=GETDATE()\r\n                                              WHERE FID IN (SELECT TOP {1} s.FID \r\n                                                        FROM T_BAS_BILLNOREPAIRSOURCE s\r\n                                                        INNER JOIN T_BAS_BILLCODES c ON s.FCODEID=c.FCODEID\r\n                                                        WHERE FRULEID=@FRULEID AND FBYVALUE=@FBYVALUE AND s.FSTATUS='0'\r\n                                                        ORDER BY FFLOWNO ) AND FSTATUS ='0' ",
                                        trackNo, count
                                                );
                var sparams = new List<SqlParam>() {
                        new SqlParam("@FRULEID", BOS.KDDbType.AnsiString, ruleID),
                        new SqlParam("@FBYVALUE", BOS.KDDbType.AnsiString, byValue)};
                // RequiresNew detaches the claim from any caller transaction. A claim therefore
                // stays committed even if the caller later rolls back.
                using (KDTransactionScope tmp = new KDTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    DBUtils.Execute(this.Context, sql, sparams);
                    sql = string.Format("SELECT FFLOWNO FROM T_BAS_BILLNOREPAIRSOURCE WHERE FTRACKNO='{0}' ", trackNo);
                    IEnumerable<IDataRecord> records = DBUtils.ExecuteEnumerable(this.Context, sql);
                    // Values are converted to decimal to match the flow-number type used by
                    // CreateFlowNo and the rule helpers.
                    List<decimal> returnNo = records.Select(q => Convert.ToDecimal(q.GetValue(0))).ToList();
                    if (returnNo != null && returnNo.Count > 0)
                    {
                        flowNos.AddRange(returnNo);
                    }
                    // Complete commits both statements together. If anything throws before this
                    // point, disposal rolls back the UPDATE and the catch below returns an empty
                    // list.
                    tmp.Complete();
                }
            }
            catch
            {
                // A failed claim is reported exactly like an empty pool.
                flowNos = new List<decimal>();
            }
            return flowNos;
        }

        /// <summary>
        /// Formats the flow number with CreateFlowNo and replaces every occurrence of the
        /// placeholder in the template. The project must come from the same rule whose pool
        /// produced flowNo.
        /// </summary>
        private string CreateBillNo(decimal flowNo, CodeRuleSeqProject project)
        {
            string flowNoByString = BillCodeRuleHelper.CreateFlowNo(flowNo, project);
            return project.NumberValue.Replace(project.PlaceHolder, flowNoByString);
        }

        /// <summary>
        /// Marks a flow number as used for a rule and by-value. The code row id is looked up first.
        /// An existing repair row for that flow number is set to status '1'. Otherwise a new row is
        /// inserted already at status '1', with FID one above the table's current maximum. It runs
        /// in its own transaction like the other writes to this table.
        /// </summary>
        private void UpdateRepairNoResource(decimal flowNo, string ruleID, string byValue)
        {
            string sql = "SELECT FCODEID FROM T_BAS_BILLCODES WHERE FRULEID=@FRULEID AND FBYVALUE=@FBYVALUE ";
            // The scalar defaults to -1 when T_BAS_BILLCODES has no row for the rule and by-value,
            // and nothing is written then.
            int codeID = DBUtils.ExecuteScalar<int>(this.Context, sql, -1,
                                        new SqlParam("@FRULEID", BOS.KDDbType.AnsiString, ruleID),
                                        new SqlParam("@FBYVALUE", BOS.KDDbType.AnsiString, byValue));
            if (codeID >= 0)
            {
                sql = string.Format(
                        @" IF EXISTS(SELECT 1 FROM T_BAS_BILLNOREPAIRSOURCE WHERE FFLOWNO={0} AND FCODEID={1} )
                         UPDATE T_BAS_BILLNOREPAIRSOURCE SET FSTATUS='1',FUSETIME=GETDATE() WHERE FFLOWNO={0} AND FCODEID={1} 
                         ELSE 
                         INSERT INTO T_BAS_BILLNOREPAIRSOURCE(FID,FFLOWNO,FCODEID,FSTATUS,FUSETIME)
                         VALUES((SELECT ISNULL(MAX(FID), 0) + 1 FROM T_BAS_BILLNOREPAIRSOURCE),{0},{1},'1',GETDATE()) ", flowNo, codeID
                    );
                // A separate transaction keeps this mark committed independently of the caller's
                // save.
                using (KDTransactionScope tmp = new KDTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    DBUtils.Execute(this.Context, sql);
                    tmp.Complete();
                }
            }
        }

        /// <summary>
        /// Obsolete. Removes the first entity's number from T_BAS_BILLNOREPAIRRECORDS. It returns
        /// early when the form has no bill number field or the first entity's number is blank. The
        /// rule is taken from the bill type, or else from the default rule row. A pattern built
        /// from the template picks the numbered part out of the stored value, and the two-string
        /// overload deletes that part.
        /// </summary>
        [Obsolete]
        public void DeleteBillNoInCache(DynamicObject[] dataEntities)
        {
            DynamicObject dataObj = dataEntities[0];
            
            Field field = Businessinfo.GetBillNoField();
            if (field == null)
            {
                return;
            }
            object obj = dataObj[field.PropertyName];
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(obj))
            {
                return;
            }

            List<string> lstBillNo = new List<string>();
            foreach (DynamicObject dataObject in dataEntities)
            {
                object objValue = dataObject[field.PropertyName];
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(objValue))
                {
                    lstBillNo.Add(objValue.ToString());
                }
            }

            // A bill type field is looked up only for bill forms. Its rule, if any, is used so
            // that a number generated under another bill type's rule is not deleted.
            Form billForm = Businessinfo.GetForm();
            BillTypeField billTypeField = null;
            // 缓存订单按照单据类型取编码规则，跳过编码删除防止误删除别的单据类型编码
            if (billForm.ElementType == (int)ElementType.ELE_BILL)
            {
                billTypeField = Businessinfo.GetFieldList()
                    .Find(p => p is BillTypeField) as BillTypeField;
            }
            // Empty when there is no bill type field, the entity has no bill type, or the bill
            // type names no rule.
            string ruleId = GetCodeRuleByBillType(billTypeField, dataObj);  //自定义规则ID

            string formId = Businessinfo.GetForm().Id;
            // With no rule rows for the form and rule, there is nothing to match against, so the
            // method returns.
            DataTable tableRule = BillCodeRuleHelper.GetSpecificOrDefaultRuleEntrys(this.Context, formId, ruleId);
            if (tableRule == null
                || tableRule.Rows.Count < 1)
            {
                return;
            }
            DataRow[] rules;
            // An empty rule id falls back to the row flagged FISDEFAULT = '1'. It stays empty if
            // no row carries the flag.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId))
            {
                rules = tableRule.Select("FISDEFAULT = '1'");
                if (rules.Length > 0)
                {
                    ruleId = rules[0]["FRULEID"].ToString();
                }
            }

            DataRow[] datarows = tableRule.Select();
            CodeRuleSeqProject seqField = new CodeRuleSeqProject(this.Context, Businessinfo, dataObj, datarows);
            string numberValue = seqField.NumberValue;
            string flowNoValue = BillCodeRuleHelper.BuildFlowNoExpression(seqField);
            // The pattern is the template with its placeholder replaced by the flow-number
            // expression. Match.Value is the first matching span, or an empty string when nothing
            // matches, and that value is what gets deleted.
            Regex reg = new Regex(numberValue.Replace(seqField.PlaceHolder, flowNoValue));
            Match match = reg.Match(obj.ToString());

            DeleteBillNoInCache(ruleId, formId, match.Value);
        }

        /// <summary>
        /// Obsolete. Deletes the record for a rule and bill number when it exists. Single quotes
        /// are doubled because both values are embedded as SQL string literals, and a null rule id
        /// is treated as empty.
        /// </summary>
        [Obsolete]
        public void DeleteBillNoInCache(string ruleID, string formID, string billNo)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("IF EXISTS(SELECT 1 FROM {0} WHERE FRULEID = '{1}' AND FBILLNO = '{2}')" +
                            "  DELETE FROM {0} WHERE FRULEID = '{1}' AND FBILLNO = '{2}'",
                            "T_BAS_BILLNOREPAIRRECORDS", (ruleID ?? string.Empty).Replace("'", "''"), billNo.Replace("'", "''"));

            DBUtils.Execute(this.Context, sb.ToString());
        }

        /// <summary>
        /// 更新编码的最大值
        /// </summary>
        /// <param name="dataEntities"></param>
        public void UpdateMaxSerialNo(List<DynamicObject> dataEntities)
        {
            // An empty rule id makes the array overload process every rule configured for the
            // form.
            UpdateMaxSerialNo(dataEntities.ToArray(), string.Empty);
        }

        /// <summary>
        /// 获取编码规则用到的字段
        /// </summary>
        public List<string> GetCodeRuleFieldList(string ruleId)
        {
            // Lists the keys of fields a rule depends on: the bill number field first, then each
            // FPROJECTID of the rule's entries. For a base property field, its controlling field
            // key is added just before it. Distinct drops repeats and keeps first-seen order. The
            // form must have a bill number field, because its Key is read without a null check.
            DataTable tbCodeRule = BillCodeRuleHelper.GetRuleEntryById(this.Context, ruleId);
            List<string> fieldKeys = new List<string> { };
            Field billNoField = Businessinfo.GetBillNoField();
            fieldKeys.Add(billNoField.Key);
            foreach (DataRow row in tbCodeRule.Rows)
            {
                // Entries whose FPROJECTID is DBNull, null or blank contribute no field key.
                if (row["FPROJECTID"] != DBNull.Value 
                    && row["FPROJECTID"] != null)
                {
                    string columnKey = row["FPROJECTID"].ToString();
                    if (!string.IsNullOrWhiteSpace(columnKey))
                    {
                        // A base property field shows a value taken from another field. That
                        // source field (ControlFieldKey) is returned too, so changes to it can
                        // also trigger renumbering.
                        var field = Businessinfo.GetField(columnKey) as BasePropertyField;
                        if (field != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.ControlFieldKey))
                        {
                            fieldKeys.Add(field.ControlFieldKey);
                        }
                        fieldKeys.Add(columnKey);
                    }
                }
            }
            return fieldKeys.Distinct().ToList();
        }
        /// <summary>
        /// Finds the highest flow number among the entities' numbers for one rule and one by-value.
        /// Only numbers whose project has the same by-value as codebyValue (case-insensitive)
        /// count. The flow part is extracted by a plug-in, by the repair expression for version
        /// "A", or by a pattern derived from the template. Returns null when the rule has no entity
        /// row or no usable field; otherwise UpdatedMaxNo is at least 0.
        /// </summary>
        public BillCodeMaxNo GetBillcodeUpdateMaxNo(DynamicObject[] dataEntities, string ruleId, int codeId, string codebyValue)
        {
            Form billForm = Businessinfo.GetForm();
            DataTable tableRuleEntity = BillCodeRuleHelper.GetRuleEntityById(this.Context, ruleId);
            if (tableRuleEntity == null || tableRuleEntity.Rows.Count == 0)
            {
                return null;
            }
            Field billNoField = this.Businessinfo.GetBillNoField();
            // FSPECIFICKEY names a field other than the bill number field that this rule numbers.
            // When present, numbers are read from that field instead.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tableRuleEntity.Rows[0]["FSPECIFICKEY"]))
            {
                string fieldKey = tableRuleEntity.Rows[0]["FSPECIFICKEY"].ToString();
                billNoField = this.Businessinfo.GetField(fieldKey);
            }
            if (billNoField == null)
            {
                return null;
            }
            decimal maxNum = 0;
            AbstractBillCodeRulePlugIn plugIn = null;
            if (BillCodeRuleHelper.IsExistsPlugIn(this.Context.DBId, ruleId))
            {
                Type type = billCodePlugIn[this.Context.DBId][ruleId];
                plugIn = BillCodeRuleHelper.GetBillCodePlugIn(this.Context, ruleId, type);
            }

            foreach (var dataobj in dataEntities)
            {
                // GetBillNoList can yield several values per entity. Blank values are dropped
                // before parsing.
                List<string> lstBillNo = BillCodeRuleHelper.GetBillNoList(dataobj, billNoField)
                                                .Where(billCode => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(billCode)).ToList();
                if (lstBillNo != null && lstBillNo.Count > 0)
                {
                    foreach (var curBillCode in lstBillNo)
                    {
                        DataRow[] toSure = tableRuleEntity.Select();
                        // The project is rebuilt for each number because its by-value and template
                        // depend on the entity's own data.
                        CodeRuleSeqProject seqField = new CodeRuleSeqProject(this.Context, Businessinfo, dataobj, toSure);
                        string tempNo = string.Empty;
                        string plugResult = null;
                        if (seqField.FlowCodeByValue.EqualsIgnoreCase(codebyValue))
                        {
                            // For version "A" rules, group 1 of the repair expression holds the
                            // flow digits. A failed match, or a match without a capture group,
                            // skips this number.
                            if(seqField.Version.EqualsIgnoreCase("A"))
                            {
                                string regExp = BillCodeRuleHelper.BuildRepairExpression(seqField);
                                // When a plug-in is registered, it extracts the flow part from the
                                // template and number. A non-blank plugResult later overwrites
                                // tempNo.
                                if (plugIn != null)
                                {
                                    BillCodeRuleSetArgs args = new BillCodeRuleSetArgs(Context)
                                    {
                                        Businessinfo = seqField.Businessinfo,
                                        RuleId = seqField.RuleID,
                                        BillNoTemplate = seqField.NumberValue,
                                        BillNo = curBillCode
                                    };
                                    plugResult = plugIn.GetOriginalValueByRegExp(args);
                                }
                                else
                                {
                                    Regex reg = new Regex(regExp);
                                    Match match = reg.Match(curBillCode);
                                    if (!match.Success || match.Groups.Count <= 1)
                                    {
                                        continue;
                                    }
                                    tempNo = match.Groups[1].Value;
                                }
                            }
                            else if (plugIn != null)
                            {
                                BillCodeRuleSetArgs args = new BillCodeRuleSetArgs(Context)
                                {
                                    Businessinfo = seqField.Businessinfo,
                                    RuleId = seqField.RuleID,
                                    BillNoTemplate = seqField.NumberValue,
                                    BillNo = curBillCode
                                };
                                plugResult = plugIn.GetOriginalValueByRegExp(args);
                            }
                            else
                            {
                                // A template without the placeholder has no flow part to extract,
                                // so the number is skipped.
                                if (!seqField.NumberValue.Contains(seqField.PlaceHolder))
                                {
                                    continue;
                                }

                                string sourceValue = seqField.NumberValue;
                                string flowNo = BillCodeRuleHelper.BuildFlowNoExpression(seqField);
                                // GetEscapeFlowNo returns the template prepared for use in a
                                // regular expression. The placeholder is then swapped for the
                                // flow-number expression to give the full pattern.
                                string escapeFlowNo = BillCodeRuleHelper.GetEscapeFlowNo(sourceValue, seqField);
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(escapeFlowNo))
                                    continue;
                                string expressStr = escapeFlowNo.Replace(seqField.PlaceHolder, flowNo);

                                Regex reg = new Regex(expressStr);
                                // The template with the placeholder removed is non-empty when the
                                // template has fixed text around the flow part. In that case,
                                // group 1 of the full match is narrowed again by the flow
                                // expression. A template that is only the placeholder is narrowed
                                // from the whole match instead.
                                string removePlaceHolderStr = sourceValue.Replace(seqField.PlaceHolder, "");
                                if (!reg.IsMatch(curBillCode))
                                {
                                    continue;
                                }
                                Regex flagExp = new Regex(flowNo);
                                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(removePlaceHolderStr))
                                {
                                    // 组合编码
                                    if (reg.Match(curBillCode).Groups.Count > 1)
                                    {
                                        tempNo = flagExp.Match(reg.Match(curBillCode).Groups[1].Value).Value;
                                    }
                                }
                                else
                                {
                                    tempNo = flagExp.Match(reg.Match(curBillCode).Value).Value;
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(plugResult))
                            {
                                tempNo = plugResult;
                            }
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempNo))
                            {
                                // Padding characters other than '0' are stripped before parsing;
                                // with '*' as padding, "**15" becomes "15". A '0' pad is left
                                // alone because stripping it would also remove inner zeros,
                                // turning "0100" into "1". decimal.TryParse already accepts
                                // leading zeros.
                                if (seqField.FlowAddChar != '0')
                                {
                                    tempNo = tempNo.Replace(seqField.FlowAddChar.ToString(), string.Empty);
                                }
                                decimal parsedNo;
                                // Non-numeric remainders are ignored, and only a strictly larger
                                // value replaces the running maximum.
                                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempNo)
                                   && decimal.TryParse(tempNo, out parsedNo) && parsedNo > maxNum)
                                {
                                    maxNum = parsedNo;
                                }
                            }
                        }
                    }
                }
            }
            BillCodeMaxNo result = new BillCodeMaxNo()
            {
                RuleId = ruleId,
                UpdatedMaxNo = maxNum,
                CodeByValue = codebyValue
            };
            return result;
        }
        /// <summary>
        /// For each rule, either the given one or every distinct rule id in the form's entry rows,
        /// pairs the highest flow number found in the entities with the stored FNUMMAX and FCODEID
        /// from T_BAS_BILLCODES. By-values without a stored row are left out. Returns null when the
        /// form has no rule rows. Nothing is written to the database.
        /// </summary>
        public List<BillCodeMaxNo> GetUpdateMaxNoList(DynamicObject[] dataEntities,string paraRuleId)
        {
            List<BillCodeMaxNo> result = new List<BillCodeMaxNo>();
            Form billForm = Businessinfo.GetForm();
            DataTable tbRuleEntrys = BillCodeRuleHelper.GetRuleEntrysByFormID(this.Context, billForm.Id);
            if (tbRuleEntrys == null || tbRuleEntrys.Rows.Count < 1)
            {
                return null;
            }

            List<string> ruleIdList = new List<string>();
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(paraRuleId))
            {
                // Blank rule ids are skipped, so GetUpdateMaxNoDictionary never receives one from
                // this path.
                var entryRuleIds = tbRuleEntrys.Select().Where(p => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p["FRULEID"])).Select(p => p["FRULEID"].ToString());
                ruleIdList = entryRuleIds.Distinct().ToList();
            }
            else
            {
                ruleIdList.Add(paraRuleId);
            }

            foreach (var ruleId in ruleIdList)
            {
                Dictionary<string, Tuple<CodeRuleSeqProject, string, string, decimal>> dicUpdataMaxNum = GetUpdateMaxNoDictionary(dataEntities, tbRuleEntrys, ruleId);
                string sql = "SELECT FCODEID,FRULEID,FBYVALUE,FNUMMAX FROM T_BAS_BILLCODES WHERE FRULEID =@FRULEID";
                var sparams = new List<SqlParam>() 
                        {new SqlParam("@FRULEID", BOS.KDDbType.AnsiString, ruleId) };
                var a_codeInfo = DBUtils.ExecuteDataSet(Context, CommandType.Text, sql, sparams);
                var tempDataTable = a_codeInfo.Tables[0];
                // Returns the items collected for earlier rules if the query yields no table.
                if(tempDataTable==null)
                    return result;
                foreach (var p in dicUpdataMaxNum)
                {
                    var maxNumTuple = p.Value;
                    string ruleIdValue = maxNumTuple.Item2;
                    string byValue = maxNumTuple.Item3;
                    decimal maxNo = maxNumTuple.Item4;
                    // Looks up the stored row for this rule and by-value. Both values are
                    // formatted into a DataTable filter expression.
                    var ruleBYValue = a_codeInfo.Tables[0].Select(string.Format("FRULEID = '{0}' AND FBYVALUE = '{1}'", ruleIdValue, byValue));
                    if (ruleBYValue.Length > 0)
                    {
                        BillCodeMaxNo temp = new BillCodeMaxNo()
                        {
                            RuleId = ruleIdValue,
                            UpdatedMaxNo = maxNo,
                            CodeByValue = byValue
                        };
                        decimal currentMaxNo = new decimal(0);
                        // An unparsable FNUMMAX leaves CurrentMaxNo at 0. FCODEID, by contrast, is
                        // parsed strictly and throws when it is not an integer.
                        decimal.TryParse(ruleBYValue[0]["FNUMMAX"].ToString(), out currentMaxNo);
                        temp.CurrentMaxNo = currentMaxNo;
                        temp.CodeId = int.Parse(ruleBYValue[0]["FCODEID"].ToString());
                        result.Add(temp);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获取每种编码类型的最大值 eg：(RuleNop_ByFormNo, CodeRuleSeqProject)
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="tbRuleEntrys"></param>
        /// <param name="ruleId"></param>
        /// <returns></returns>
        private Dictionary<string, System.Tuple<CodeRuleSeqProject, string, string, decimal>> GetUpdateMaxNoDictionary(DynamicObject[] dataEntities, System.Data.DataTable tbRuleEntrys, string ruleId)
        {
            // Builds, for one rule, a map keyed "RuleID_ByValue" to (project, rule id, by-value,
            // highest flow number) over every number in the entities. Plug-in and version "A"
            // numbers are measured in the first pass. Template-based numbers are only collected in
            // that pass and measured afterwards against every pattern seen. A blank rule id throws
            // ArgumentNullException.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId))
            {
                throw new ArgumentNullException("ruleId");
            }
            Dictionary<string, Tuple<CodeRuleSeqProject, string, string, decimal>> dicUpdataMaxNum = new Dictionary<string, Tuple<CodeRuleSeqProject, string, string, decimal>>();
            // If the rule numbers a specific field, that field replaces the bill number field for
            // reading values.
            Dictionary<string, Field> dicBillField = BillCodeRuleHelper.GetSpecificFieldDic(Context, Businessinfo, new List<string>() { ruleId });

            AbstractBillCodeRulePlugIn plugIn = null;
            if (BillCodeRuleHelper.IsExistsPlugIn(this.Context.DBId, ruleId))
            {
                Type type = billCodePlugIn[this.Context.DBId][ruleId];
                plugIn = BillCodeRuleHelper.GetBillCodePlugIn(this.Context, ruleId, type);
            }

            // dicMax maps each distinct pattern string to the project that produced it and whether
            // its template has fixed text. Entities yielding the same pattern share one entry, and
            // the last project stored wins. set holds every number that reached the template
            // branch.
            Dictionary<string, Tuple<CodeRuleSeqProject, bool>> dicMax = new Dictionary<string, Tuple<CodeRuleSeqProject, bool>>();   //备用编码字典key:ByDateRegExp
            HashSet<string> set = new HashSet<string>();
            Field billNoField = Businessinfo.GetBillNoField();
            foreach (DynamicObject dataobj in dataEntities)
            {
                if (dicBillField.ContainsKey(ruleId))
                {
                    billNoField = dicBillField[ruleId];
                }
                List<string> lstBillNo = BillCodeRuleHelper.GetBillNoList(dataobj, billNoField).Where(billCode => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(billCode)).ToList();

                foreach (string curBillCode in lstBillNo)
                {
                    // Rule rows are filtered to this rule, and the project is rebuilt per entity
                    // because its by-value comes from the entity's data.
                    DataRow[] toSure = tbRuleEntrys.Select(string.Format("FRULEID='{0}'", ruleId));
                    CodeRuleSeqProject project = new CodeRuleSeqProject(this.Context, Businessinfo, dataobj, toSure);
                    string tempNo = string.Empty;
                    string plugResult = null;
                    if (project.Version.EqualsIgnoreCase("A"))
                    {
                        // Entities for which IsSameByValue reports false against these rule rows
                        // are skipped for version "A" rules.
                        if (!project.IsSameByValue(dataobj, toSure))
                        {
                            continue;
                        }
                        // The version "A" pattern is built from the entity's data, and its group 1
                        // is taken as the flow part.
                        string regExp = BillCodeRuleHelper.BuildRegExpByData(project, dataobj);
                        if (plugIn != null)
                        {
                            BillCodeRuleSetArgs args = new BillCodeRuleSetArgs(Context)
                            {
                                Businessinfo = project.Businessinfo,
                                RuleId = project.RuleID,
                                BillNoTemplate = project.NumberValue,
                                BillNo = curBillCode
                            };
                            plugResult = plugIn.GetOriginalValueByRegExp(args);
                        }
                        else
                        {
                            Regex reg = new Regex(regExp);
                            Match match = reg.Match(curBillCode);
                            if (!match.Success || match.Groups.Count <= 1)
                            {
                                continue;
                            }
                            tempNo = match.Groups[1].Value;
                        }
                    }
                    else if (plugIn != null)
                    {
                        BillCodeRuleSetArgs args = new BillCodeRuleSetArgs(Context)
                        {
                            Businessinfo = project.Businessinfo,
                            RuleId = project.RuleID,
                            BillNoTemplate = project.NumberValue,
                            BillNo = curBillCode
                        };
                        plugResult = plugIn.GetOriginalValueByRegExp(args);
                    }
                    else
                    {
                        if (!project.NumberValue.Contains(project.PlaceHolder))
                        {
                            continue;
                        }

                        string sourceValue = project.NumberValue;
                        string flowNo = BillCodeRuleHelper.BuildFlowNoExpression(project);
                        string escapeFlowNo = BillCodeRuleHelper.GetEscapeFlowNo(sourceValue, project);
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(escapeFlowNo))
                            continue;
                        string expressStr = escapeFlowNo.Replace(project.PlaceHolder, flowNo);

                        Regex reg = new Regex(expressStr);

                        string removePlaceHolderStr = sourceValue.Replace(project.PlaceHolder, "");
                        // No flow number is extracted here. The number is queued in set and the
                        // pattern in dicMax for the second pass after the loop.
                        set.Add(curBillCode);
                        Regex flagExp = new Regex(flowNo);
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(removePlaceHolderStr))
                        {
                            dicMax[expressStr] = new Tuple<CodeRuleSeqProject, bool>(project, true);
                        }
                        else
                        {
                            dicMax[expressStr] = new Tuple<CodeRuleSeqProject, bool>(project, false);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(plugResult))
                    {
                        tempNo = plugResult;
                    }
                    // Only the plug-in and version "A" branches can produce tempNo in this pass.
                    // Template-based numbers reach SetMaxUpdateDic in the second pass.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempNo))
                        SetMaxUpdateDic(project, tempNo, dicUpdataMaxNum);
                }
            }

            //部分编码并不符合规则表达式，需要特殊处理
            if (set.Count > 0 && dicMax.Count > 0)
            {
                // Second pass: every collected number is tested against every collected pattern.
                // With fixed template text, the flow part is cut from group 1 by the flow
                // expression; otherwise it is cut from the whole match. A number matching several
                // patterns contributes to each matching project's key.
                foreach (var reKey in dicMax)
                {
                    Regex pattern = new Regex(reKey.Key);
                    string flowNo = BillCodeRuleHelper.BuildFlowNoExpression(reKey.Value.Item1);
                    Regex group = new Regex(flowNo);
                    foreach (var s in set)
                    {
                        if (pattern.IsMatch(s))
                        {
                            string tempFlowNo =null;
                            if(reKey.Value.Item2)
                                tempFlowNo = group.Match(pattern.Match(s).Groups[1].Value).Value;
                            else
                                tempFlowNo = group.Match(pattern.Match(s).Value).Value;
                            SetMaxUpdateDic(reKey.Value.Item1, tempFlowNo, dicUpdataMaxNum);
                        }
                    }
                }
            }
            return dicUpdataMaxNum;
        }

        /// <summary>
        /// Merges one flow value into the map. Padding other than '0' is stripped, and blank or
        /// non-numeric values are ignored. The key joins the rule id and the by-value with "_", so
        /// rule "R1" with by-value "A01" uses "R1_A01". A later value replaces the entry only when
        /// larger: values 12, 9 and 15 leave 15.
        /// </summary>
        private void SetMaxUpdateDic(CodeRuleSeqProject seqField, string flowNoValue, Dictionary<string, Tuple<CodeRuleSeqProject, string, string, decimal>> dicUpdataMaxNum)
        {
            if (seqField.FlowAddChar != '0')
            {
                flowNoValue = flowNoValue.Replace(seqField.FlowAddChar.ToString(), string.Empty);
            }

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(flowNoValue))
            {
                return;
            }
            decimal value;
            if (!decimal.TryParse(flowNoValue, out value))
            {
                return;
            }

            string updataKey = seqField.RuleID + "_" + seqField.FlowCodeByValue;
            //编码字典最大值：取当前值与数据库最大值比较，取最大值
            if (dicUpdataMaxNum.ContainsKey(updataKey))
            {
                decimal oldMax = dicUpdataMaxNum[updataKey].Item4;
                if (value > oldMax)
                {
                    dicUpdataMaxNum[updataKey] = new Tuple<CodeRuleSeqProject, string, string, decimal>(seqField, seqField.RuleID, seqField.FlowCodeByValue, value);
                }
                return;
            }
            dicUpdataMaxNum.Add(updataKey, new Tuple<CodeRuleSeqProject, string, string, decimal>(seqField, seqField.RuleID, seqField.FlowCodeByValue, value));
        }

        /// <summary>
        /// Returns numbers of the given bills to the repair pool, for example when those bills are
        /// removed. For each bill, the rule comes from GetRuleId. The flow part is cut out of its
        /// number with GetFlowNoRegex inside the escaped template, padding is removed, and the
        /// parsed value is saved as free. Bills without an auto-repair rule, a number or a matching
        /// flow part are skipped.
        /// </summary>
        internal void RecoverBillNo(List<DynamicObject> objList)
        {
            Form billForm = Businessinfo.GetForm();
            DataTable ruleTable = BillCodeRuleHelper.GetRuleEntrysByFormID(Context, billForm.Id);
            if (ruleTable.Rows.Count == 0)
            {
                return;
            }
            BillTypeField billTypeField = GetBillTypeField(billForm);
            Field billNoField = Businessinfo.GetBillNoField();
            if (billNoField == null)
            {
                return;
            }
            foreach (DynamicObject billObj in objList)
            {
                string ruleID = GetRuleId(billObj, ruleTable, billTypeField);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleID))
                    continue;
                string billNo = null;
                if (billObj.DynamicObjectType.Properties.Contains(billNoField.PropertyName))
                    billNo = billObj[billNoField.PropertyName] == null ? string.Empty : billObj[billNoField.PropertyName].ToString();
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(billNo))
                    continue;
                // Rows are filtered to the bill's rule so the project uses that rule's template
                // and by-value settings.
                DataRow[] rules = ruleTable.Select("FRULEID = '" + ruleID + "'");

                CodeRuleSeqProject project = new CodeRuleSeqProject(this.Context, Businessinfo, billObj, rules);
                string regExp = BillCodeRuleHelper.GetFlowNoRegex(project);
                string expressStr = BillCodeRuleHelper.GetEscapeFlowNo(project.NumberValue, project).Replace(project.PlaceHolder, regExp);

                Regex reg = new Regex(expressStr);

                Match match = reg.Match(billNo);
                if (match.Success && match.Groups.Count > 1)
                {
                    string tempNo = match.Groups[1].Value;
                    tempNo = BillCodeRuleHelper.RemoveAddChar(project, tempNo);
                    decimal flowNo;
                    // NumberStyles.Any with a null provider parses with the current culture and
                    // accepts signs, separators and surrounding spaces.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempNo) && decimal.TryParse(tempNo, System.Globalization.NumberStyles.Any, null, out flowNo))
                    {
                        SaveRepaireNo(flowNo, project);
                    }
                }
            }
        }

        /// <summary>
        /// Frees one flow number. A row that is already free ('0') is left alone. A claimed row
        /// ('1') is set back to '0'. A missing row, or one with a blank status, leads to inserting
        /// a new free row. Errors are logged rather than thrown, so one failing bill does not stop
        /// RecoverBillNo for the others.
        /// </summary>
        private void SaveRepaireNo(decimal flowNo, CodeRuleSeqProject project)
        {
            try
            {
                string orgStatus = null;
                bool isExistRepairNo = TryGetRepairNoStatus(flowNo, project, out orgStatus);
                if (isExistRepairNo && orgStatus == "0")
                {
                    return;
                }
                if (isExistRepairNo && orgStatus == "1")
                {
                    UpdateRepairNo(flowNo, project);
                    return;
                }
                InsertRepairNo(flowNo, project);
            }
            catch (Exception exc)
            {
                Logger.Error("BOS", exc.Message, exc);
            }
        }
        /// <summary>
        /// Frees a claimed row by setting status '0' for the flow number under the first code id
        /// matching the rule and by-value. FTRACKNO and FUSETIME keep their old values.
        /// </summary>
        private void UpdateRepairNo(decimal flowNo, CodeRuleSeqProject project)
        {
            string sql = @"UPDATE T_BAS_BILLNOREPAIRSOURCE SET FSTATUS ='0' 
                                WHERE FCODEID =
                                (SELECT TOP 1 FCODEID FROM T_BAS_BILLCODES WHERE FRULEID =@FRULEID AND FBYVALUE=@FBYVALUE) AND FFLOWNO =@FFLOWNO";
            var sparams = new List<SqlParam>() {
                        new SqlParam("@FRULEID", BOS.KDDbType.AnsiString, project.RuleID),
                        new SqlParam("@FBYVALUE", BOS.KDDbType.AnsiString, project.FlowCodeByValue),
                        new SqlParam("@FFLOWNO", BOS.KDDbType.Decimal, flowNo)};
            DBUtils.Execute(this.Context, sql, sparams);
        }
        /// <summary>
        /// Adds a free row. FID is one above the table's current maximum, computed in the same
        /// statement. The code id comes from the first T_BAS_BILLCODES row for the rule and
        /// by-value.
        /// </summary>
        private void InsertRepairNo(decimal flowNo, CodeRuleSeqProject project)
        {
            string sql =
                    @"INSERT INTO T_BAS_BILLNOREPAIRSOURCE (FID,FCODEID,FFLOWNO,FSTATUS) 
                                VALUES ((SELECT ISNULL(MAX(FID),0)+1 FROM T_BAS_BILLNOREPAIRSOURCE),
                                (SELECT TOP 1 FCODEID FROM T_BAS_BILLCODES WHERE FRULEID =@FRULEID AND FBYVALUE=@FBYVALUE),@FFLOWNO,'0')";
            var sparams = new List<SqlParam>() {
                        new SqlParam("@FRULEID", BOS.KDDbType.AnsiString, project.RuleID),
                        new SqlParam("@FBYVALUE", BOS.KDDbType.AnsiString, project.FlowCodeByValue),
                        new SqlParam("@FFLOWNO", BOS.KDDbType.Decimal, flowNo)};
            DBUtils.Execute(this.Context, sql, sparams);
        }
        /// <summary>
        /// Reports whether a repair row exists for the flow number under the rule's code id, and
        /// gives its status. Only the first returned row is read, and a blank status counts as no
        /// row.
        /// </summary>
        private bool TryGetRepairNoStatus(decimal flowNo, CodeRuleSeqProject project, out string status)
        {
            string sql = @"SELECT FSTATUS FROM T_BAS_BILLNOREPAIRSOURCE
                                WHERE FCODEID = (SELECT TOP 1 FCODEID FROM T_BAS_BILLCODES WHERE FRULEID =@FRULEID AND FBYVALUE=@FBYVALUE)
                                      AND FFLOWNO=@FFLOWNO";
            var sparams = new List<SqlParam>() {
                        new SqlParam("@FRULEID", BOS.KDDbType.AnsiString, project.RuleID),
                        new SqlParam("@FBYVALUE", BOS.KDDbType.AnsiString, project.FlowCodeByValue),
                        new SqlParam("@FFLOWNO", BOS.KDDbType.Decimal, flowNo)};
            DataSet ds = DBUtils.ExecuteDataSet(this.Context, CommandType.Text, sql, sparams);
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                status = string.Empty;
                return false;
            }
            object oStatus = ds.Tables[0].Rows[0]["FSTATUS"];
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(oStatus))
            {
                status = string.Empty;
                return false;
            }
            status = oStatus.ToString();
            return true;
        }
        #endregion
        #region 根据单据类型获取编码规则

        /// <summary>
        /// Chooses the rule used when recovering numbers. The default rule qualifies only if it is
        /// also flagged FISAutoBILLNO = '1'. When the form has a bill type field and the bill type
        /// names a rule, that rule is used only if it too is auto-repair; otherwise the result is
        /// empty, with no fallback to the default. A bill type without its own rule falls back to
        /// the default.
        /// </summary>
        private string GetRuleId(DynamicObject obj, System.Data.DataTable ruleTable, Kingdee.BOS.Core.Metadata.FieldElement.BillTypeField billTypeField)
        {
            string ruleId = string.Empty;
            var drs = ruleTable.Select("FISDEFAULT = '1' AND FISAutoBILLNO ='1' ");
            if (drs.Length > 0)
            {
                ruleId = drs[0]["FRULEID"].ToString();
            }

            if (billTypeField != null)
            {
                string ruleId2 = GetCodeRuleByBillType(billTypeField, obj);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId2))
                {
                    return ruleId;
                }
                var drs2 = ruleTable.Select("FISAutoBILLNO ='1' AND FRULEID = '" + ruleId2 + "'");
                if (drs2.Length > 0)
                {
                    return ruleId2;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return ruleId;
            }
        }

        /// <summary>
        /// Only bill and barcode-bill forms carry a bill type that can override the code rule.
        /// </summary>
        private BillTypeField GetBillTypeField(Form billForm)
        {
            if (billForm.ElementType == (int)ElementType.ELE_BILL 
                || billForm.ElementType == (int)ElementType.ELE_BARCODEBILL)
            {
                return Businessinfo.GetBillTypeField();
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Raises the stored maximum flow numbers to cover the entities' numbers. For each rule,
        /// either the given one or all rules of the form, every "RuleID_ByValue" entry is passed to
        /// UpdateMaxValue. One operation log is then written per rule, listing at most the first 10
        /// entries.
        /// </summary>
        public void UpdateMaxSerialNo(DynamicObject[] dataEntities, string paraRuleId)
        {
            Form billForm = Businessinfo.GetForm();
            System.Data.DataTable tbRuleEntrys = BillCodeRuleHelper.GetRuleEntrysByFormID(this.Context, billForm.Id);
            if (tbRuleEntrys == null || tbRuleEntrys.Rows.Count < 1)
            {
                return;

            }
            List<string> ruleIdList = new List<string>();
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(paraRuleId))
            {
                var entryRuleIds = tbRuleEntrys.Select().Where(p => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p["FRULEID"])).Select(p => p["FRULEID"].ToString());
                ruleIdList = entryRuleIds.Distinct().ToList();
            }
            else
            {
                ruleIdList.Add(paraRuleId);
            }
            foreach (var ruleId in ruleIdList)
            {
                Dictionary<string, System.Tuple<CodeRuleSeqProject, string, string, decimal>> dicUpdataMaxNum = GetUpdateMaxNoDictionary(dataEntities, tbRuleEntrys, ruleId);
                if (dicUpdataMaxNum == null)
                {
                    return;
                }
                int n = 0;
                StringBuilder strListUpdated = new StringBuilder();
                foreach (var p in dicUpdataMaxNum)
                {
                    var maxNumTuple = p.Value;

                    string ruleIdValue = maxNumTuple.Item2;
                    string byValue = maxNumTuple.Item3;
                    decimal maxNo = maxNumTuple.Item4;

                    CodeRuleSeqProject seqField = maxNumTuple.Item1;

                    BillCodeRuleHelper.UpdateMaxValue(this.Context, ruleIdValue, byValue, maxNo, seqField);
                    n += 1;
                    if (n <= 10)
                    {
                        // The format prints up to ten decimals without trailing zeros, so 125
                        // prints as "125" and 12.50 as "12.5".
                        strListUpdated.AppendFormat("RuleId={0},ByValue={1},NumMax={2}.{3}",
                            ruleIdValue, byValue, maxNo.ToString("#0.##########"), Environment.NewLine);
                    }
                }
                WriteUpdateLog(ruleId, strListUpdated.ToString());
            }
        }

        private void WriteUpdateLog(string ruleId, string content)
        {
            // The log description is the localized success text followed by the listed lines. With
            // no entries it is the success text alone.
            StringBuilder strResult = new StringBuilder(ResManager.LoadKDString("编码规则更新最大流水号成功。", "002002030031760", SubSystemType.BASE));
            strResult.Append(content);
            string strDescription = strResult.ToString();
            // The log entry is keyed by rule id and attached to the form id under subsystem BAS as
            // a backend operation.
            LogObject logObject = new LogObject
            {
                pkValue = ruleId,
                Description = strDescription,
                OperateName = ResManager.LoadKDString("更新最大流水号", "002014000005467", SubSystemType.BASE),
                ObjectTypeId = Businessinfo.GetForm().Id,
                SubSystemId = "BAS",
                Environment = BOS.Core.Log.OperatingEnvironment.BackendFunction
            };
            ILogService logService = ServiceHelper.GetService<ILogService>();
            logService.WriteLog(this.Context, logObject);
        }

        #region 编码分配

        /// <summary>
        /// 编码分配接口
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="listCount"></param>
        /// <returns></returns>
        public List<string> GetListBillNO(string formId, int listCount, string ruleId = "", object oBillTypeValue = null)
        {
            List<string> resultList = new List<string>();
            string sBillTypeId = string.Empty;
            // The bill type arrives as a loaded object. Only its "Id" property is used, and a
            // missing property leaves the id empty.
            if (oBillTypeValue != null)
            {
                DynamicObject doBillTypeValue = oBillTypeValue as DynamicObject;
                if (doBillTypeValue.DynamicObjectType.Properties.Contains("Id"))
                    sBillTypeId = doBillTypeValue["Id"].ToString();
            }

            resultList = GetListBillNO(formId, listCount, ruleId, sBillTypeId);

            return resultList;
        }

        /// <summary>
        /// When no rule is given but a bill type id is, the bill type's rule (BillCodeRuleID_Id)
        /// replaces the empty rule id. This requires Businessinfo to contain a bill type field.
        /// Bill type ids are compared ordinally ignoring case.
        /// </summary>
        public List<string> GetListBillNO(string formId, int count, string ruleId, string billTypeId)
        {
            List<string> resultList = new List<string>();
            string tempRuleId = ruleId;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId)   // 未指定规则时
                && !ObjectUtils.IsNullOrEmpty(billTypeId)       // 传单据类型
                && this.Businessinfo != null)
            {
                string billTypeRule = string.Empty;
                // 缓存订单按照单据类型取编码规则
                BillTypeField billTypeField = Businessinfo.GetFieldList()
                    .Find(p => p is BillTypeField) as BillTypeField;
                List<DynamicObject> lstBillType = billTypeField.BillTypeInfo;
                DynamicObject billType = lstBillType.Find(p => p["Id"].ToString().Equals(billTypeId, StringComparison.OrdinalIgnoreCase));
                // BillCodeRuleID is checked for null, but the id is read from the separate
                // BillCodeRuleID_Id property.
                if (billType != null && billType["BillCodeRuleID"] != null)
                {
                    billTypeRule = billType["BillCodeRuleID_Id"].ToString();
                }
                if (billTypeRule.Length > 0)
                {
                    tempRuleId = billTypeRule;
                }
            }

            resultList = GetListBillNO(formId, count, tempRuleId);
            return resultList;
        }

        /// <summary>
        /// Hands out count consecutive numbers for a form without touching any entity. A blank
        /// formId throws. No rule rows gives an empty list, and blank generated numbers are
        /// omitted, so the list can be shorter than count.
        /// </summary>
        public List<string> GetListBillNO(string formId, int count, string ruleId)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formId))
            {
                string errMsg = ResManager.LoadKDString("参数-FormID(formId)不允许为空", "002002030029032", SubSystemType.BASE);
                throw new Exception(errMsg);
            }
            List<string> resultList = new List<string>();
            DataTable tableRule = BillCodeRuleHelper.GetSpecificOrDefaultRuleEntrys(this.Context, formId, ruleId);
            if (tableRule == null
                || tableRule.Rows.Count < 1)
            {
                return resultList;
            }
            DataRow[] toSure = tableRule.Select();
            // The project is built without a data entity, so no by-value taken from bill data can
            // apply.
            CodeRuleSeqProject seqField = new CodeRuleSeqProject(this.Context, Businessinfo, null, toSure);
            // GetMaxValueAndUpdate is given the whole count, so one call covers the block numbered
            // below.
            decimal maxValue = BillCodeRuleHelper.GetMaxValueAndUpdate(this.Context, seqField, count);

            // The numbers are maxValue plus FlowIncrement times 1..count. With maxValue 100,
            // increment 1 and count 3, they are 101, 102 and 103; with increment 2, they are 102,
            // 104 and 106.
            for (int i = 1; i < (count + 1); i++)
            {
                string tempNo = GetBillNo(toSure, seqField, maxValue + seqField.FlowIncrement * i);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempNo))
                {
                    resultList.Add(tempNo);
                }
            }

            return resultList;
        }

        public List<BillNoInfo> GetBillNo(DynamicObject[] dataEntities, Dictionary<string, object> options = null, string specifiedCodeRule = "")
        {
            // No specific field and no original numbers are passed, so numbers go into the bill
            // number field and only this batch's values are excluded.
            return GetBillNo(dataEntities, null, null, options, specifiedCodeRule);
        }

        /// <summary>
        /// Core numbering driven by options: "CodeTime" (0 on create, 1 on save) and
        /// "UpdateMaxNum". Missing options mean create time. Each entity is numbered under the
        /// specified rule, its bill type's rule or the default rule. The result list has one
        /// BillNoInfo per entity, in order, and an empty BillNoInfo means the entity keeps its
        /// current number. Returns null when the form has no rule rows.
        /// </summary>
        private List<BillNoInfo> GetBillNo(DynamicObject[] dataEntities, Field specifiedField, List<string> lstOriBillNo, Dictionary<string, object> options = null, string specifiedCodeRule = "")
        {
            if (dataEntities == null || dataEntities.Length < 1)
            {
                throw new Exception(ResManager.LoadKDString("异常：参数dataEntities不允许为空.", "002002030029033", SubSystemType.BASE));
            }
            List<BillNoInfo> billNoInfos = new List<BillNoInfo>();

            // 获取编码生成方式(SAVE:保存时生成 CREATED:创建时生成)
            int codeTime = 0;
            bool isUpdateMaxNum = false;
            object codeTimeObject;
            if (options != null)
            {
                // 取单据编码生成方式
                if (options.TryGetValue("CodeTime", out codeTimeObject) && codeTimeObject != null)
                {
                    codeTime = Convert.ToInt32(codeTimeObject);
                }
                // 取更新编码标记
                if (options.TryGetValue("UpdateMaxNum", out codeTimeObject) && codeTimeObject != null)
                {
                    isUpdateMaxNum = Convert.ToBoolean(codeTimeObject);
                }
            }
            // Any CodeTime other than 0 or 1 is rejected.
            if (codeTime != CODEWHENSAVE && codeTime != CODEWHENCREATE)
            {
                throw new Exception(ResManager.LoadKDString("异常：参数options中必须不允许为空.", "002002030029034", SubSystemType.BASE));
            }

            Form billForm = Businessinfo.GetForm();
            DataTable tbRuleEntrys = BillCodeRuleHelper.GetRuleEntrysByFormID(this.Context, billForm.Id);
            if (tbRuleEntrys == null || tbRuleEntrys.Rows.Count < 1)
            {
                return null;
            }

            string[] billNoInfoResults = new string[dataEntities.Length];
            bool isSameBill = true;
            // A specified field with a different key switches to numbering that field.
            // User-entered values are then not kept, and GetOtherFieldRepaireNo replaces the
            // duplicate-checked repair path.
            Field billNoField = Businessinfo.GetBillNoField();
            if (specifiedField != null)
            {
                isSameBill = billNoField.Key.EqualsIgnoreCase(specifiedField.Key);
            }
            if (!isSameBill)
            {
                billNoField = specifiedField;
            }

            // 保存时生成编码
            if (codeTime == CODEWHENSAVE)
            {
                // 保存时生成编码需要检验用户录入的单据编码
                if (isSameBill)
                {
                    // At save time, the numbers the user already entered are copied into the
                    // result slots. Non-blank slots are later either kept (for loaded bills) or
                    // returned as null so the typed number stands.
                    CheckBillNo(dataEntities, billNoField, billNoInfoResults);
                }
            }

            BillTypeField billTypeField = null;
            // The bill type field is found for bill and barcode-bill forms. Each entity's bill
            // type can then select its own rule.
            if (billForm.ElementType == (int)ElementType.ELE_BILL || billForm.ElementType == (int)ElementType.ELE_BARCODEBILL)
            {
                billTypeField = Businessinfo.GetFieldList().Find(p => p is BillTypeField) as BillTypeField;
            }
            string ruleId = string.Empty;
            // The row flagged FISDEFAULT = '1' supplies the fallback rule. Without one, entities
            // whose bill type names no rule get no number.
            var drs = tbRuleEntrys.Select("FISDEFAULT = '1'");
            if (drs.Length > 0)
            {
                ruleId = drs[0]["FRULEID"].ToString();
            }
            // newRuleID is reset for each entity, so an entity whose bill type has no rule of
            // its own uses the default rule.
            string newRuleID = ruleId;
            bool isNewSimulation = false;
            int index = 0;
            foreach (var dataobj in dataEntities)
            {
                // Bills loaded from the database that already have a number are left untouched.
                // The index still advances so slots stay aligned with entities.
                if (((DataEntityBase)dataobj).DataEntityState.FromDatabase && !ObjectUtils.IsNullOrEmpty(billNoInfoResults[index]))
                {
                    index++;
                    continue;
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(specifiedCodeRule))
                {
                    newRuleID = ruleId;
                    if (billTypeField != null)
                    {
                        string ruleId2 = GetCodeRuleByBillType(billTypeField, dataobj);
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId2))
                        {
                            newRuleID = ruleId2;
                        }
                    }
                }
                else
                {
                    newRuleID = specifiedCodeRule;
                }
                // No rows for the chosen rule leaves this entity's slot null, so it receives an
                // empty BillNoInfo.
                DataRow[] toSure = tbRuleEntrys.Select(string.Format("FRULEID='{0}'", newRuleID));
                bool isAutobillNo = false;
                if (toSure.Length > 0)
                {
                    // Flags are read from the first row of the rule. A DBNull cell turns into an
                    // empty string and therefore false.
                    if (toSure[0]["FNEWSIMULATION"] != null)
                    {
                        isNewSimulation = toSure[0]["FNEWSIMULATION"].ToString() == "1" ? true : false;
                    }
                    if (toSure[0]["FISAUTOBILLNO"] != null)
                    {
                        isAutobillNo = toSure[0]["FISAUTOBILLNO"].ToString() == "1" ? true : false;
                    }

                    // At create time, rules without new simulation do not consume a number. The
                    // slot gets the DEFAULTBILLNO sentinel, which the final loop turns into an
                    // empty number plus the save-time tip.
                    if (!isNewSimulation && codeTime == CODEWHENCREATE && !isUpdateMaxNum)
                    {
                        billNoInfoResults[index] = DEFAULTBILLNO;
                    }
                    else if (string.IsNullOrWhiteSpace(billNoInfoResults[index]))
                    {
                        #region  修补编码
                        if (isAutobillNo)
                        {
                            //减少数据库访问次数
                            List<string> allBillNoInBill = BillCodeRuleHelper.GetBillNoList(dataobj, billNoField);
                            List<string> temp = new List<string>();
                            if (allBillNoInBill.Count > 0)
                            {
                                temp.AddRange(allBillNoInBill);
                            }
                            List<string> batchDataEntityBillNo = billNoInfoResults.Where(f => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(f)).ToList();
                            if (batchDataEntityBillNo.Count > 0)
                            {
                                temp.AddRange(batchDataEntityBillNo);
                            }

                            if (lstOriBillNo != null)
                            {
                                temp.AddRange(lstOriBillNo);
                            }

                            string tempNo = string.Empty;
                            if (isSameBill)
                            {
                                tempNo = GetNextBillNoByRepair(dataobj, newRuleID, temp);
                            }
                            else
                            {
                                tempNo = GetOtherFieldRepaireNo(dataobj, temp, newRuleID);
                            }

                            // A repair number already assigned to another slot is dropped. The
                            // slot then stays blank and the normal path fills it.
                            if (!billNoInfoResults.Contains(tempNo))
                                billNoInfoResults[index] = tempNo;
                        }
                        #endregion

                        // When no repair number was found, a new number is generated from the
                        // rule's sequence, checked for duplicates and written into the entity.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(billNoInfoResults[index]))
                            billNoInfoResults[index] = GetBillNo(dataobj, billNoField, toSure, options);
                    }
                    else
                    {
                        billNoInfoResults[index] = null;
                    }
                }
                else
                {
                    billNoInfoResults[index] = null;
                }
                index++;
            }
            // Sentinel slots become an empty number with the save-time tip. Null slots become an
            // empty BillNoInfo, and the rest carry their number.
            for (int i = 0; i < billNoInfoResults.Length; i++)
            {
                BillNoInfo di = new BillNoInfo();
                //如果拿到明确的编码
                if (billNoInfoResults[i] != null)
                {
                    bool isDefaultBillNo = billNoInfoResults[i] == DEFAULTBILLNO;
                    di.BillNo = isDefaultBillNo ? string.Empty : billNoInfoResults[i];
                    di.EmptyTip = isDefaultBillNo ? SAVECREATETIP : string.Empty;
                }
                billNoInfos.Add(di);
            }
            return billNoInfos;
        }

        /// <summary>
        /// 根据指定字段生成编码
        /// </summary>
        /// <param name="dataEntities">目标单据包</param>
        /// <param name="isUpdateMaxNum">是否调整最大编码</param>
        /// <param name="specifiedCodeRule">指定的编码规则ID，未指定则获取默认规则</param>
        /// <param name="specifiedField">编码字段，默认为单据编码字段</param>
        /// <param name="lstOriBillNo">原编码集合，默认为空</param>
        public List<BillNoInfo> GetBillNoByField(DynamicObject[] dataEntities, bool isUpdateMaxNum, string specifiedCodeRule, Field specifiedField, List<string> lstOriBillNo)
        {
            // The flag, field and original numbers pass to the bool overload, which routes to the
            // option-driven path unless a specific rule is given without UpdateMaxNum.
            return GetBillNo(dataEntities, isUpdateMaxNum, specifiedField, lstOriBillNo, specifiedCodeRule);
        }

        /// <summary>
        /// Picks one rule for a whole batch, or empty when the batch can't share one. No rows
        /// throws. If the rows span more than one rule and any bill type names a rule other than
        /// the first row's, the result is empty. Otherwise it is the row flagged default, or the
        /// first row's rule.
        /// </summary>
        private string GetUniqueCodeRule(DataTable curBillRuleData)
        {
            if (curBillRuleData == null || curBillRuleData.Rows.Count == 0)
                throw new KDException("", ResManager.LoadKDString("无法获取编码规则，请设置编码规则后再试", "002002030032764", SubSystemType.BASE));

            string firstRuleId = curBillRuleData.Rows[0]["FRULEID"].ToString();
            DataRow[] billTypeClose = curBillRuleData.Select(string.Format("FRULEID = '{0}'", firstRuleId));
            //单据类型与单据不一致
            if (billTypeClose.Length < curBillRuleData.Rows.Count)
            {
                BillTypeField billTypeField = Businessinfo.GetBillTypeField();
                if (billTypeField != null
                    && billTypeField.BillTypeInfo.Count > 0)
                {
                    foreach (var billType in billTypeField.BillTypeInfo)
                    {
                        BillType tempBillType = (BillType)billType;
                        if (tempBillType != null
                            && tempBillType.BillCodeRuleID != null
                            && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempBillType.BillCodeRuleID["Id"])
                            && !firstRuleId.Equals(tempBillType.BillCodeRuleID["Id"].ToString()))
                        {
                            return string.Empty;
                        }
                    }
                }
            }
            DataRow[] drs = curBillRuleData.Select(" FISDEFAULT = '1'");
            if (drs.Length > 0)
            {
                return drs[0]["FRULEID"].ToString();
            }
            return firstRuleId;
        }

        /// <summary>
        /// Reports whether a rule's numbers can be drawn as one block. That holds when no row of
        /// the rule is flagged FCODEONLYBY = '1' or FISAUTOBILLNO = '1', since neither per-value
        /// sequences nor repair numbers then apply. An empty rule id gives false.
        /// </summary>
        private bool IsUniqueByValue(DataTable curBillRuleData, string uniqueRuleId)
        {
            if (string.IsNullOrWhiteSpace(uniqueRuleId))
                return false;

            string filter = string.Format(" FRULEID = '{0}' AND (FCODEONLYBY ='1' OR FISAUTOBILLNO ='1') ", uniqueRuleId);
            DataRow[] uniqueByValueRule = curBillRuleData.Select(filter);
            bool result = uniqueByValueRule.Length == 0;

            return result;
        }

        private List<string> BatchGetBySequence(DynamicObject[] dataEntities, DataTable tbRuleEntrys, string ruleId)
        {
            // The first entity's data fixes the template and by-value for all entities, which is
            // why this path requires IsUniqueByValue.
            CodeRuleSeqProject seqField = BillCodeRuleHelper.CreateCodeRuleSeqProject(this.Context, Businessinfo, dataEntities[0], ruleId);
            // One helper call returns already formatted flow strings for the entity count. Each is
            // substituted into the same template.
            var FlowNoList = BillCodeRuleHelper.BatchGetFlowNo(Context, seqField, dataEntities.Length);
            List<string> resultList = new List<string>();
            foreach (var item in FlowNoList)
            {
                string billNo = seqField.NumberValue;
                billNo = billNo.Replace(seqField.PlaceHolder, item);
                resultList.Add(billNo);
            }

            return resultList;
        }

        /// <summary>
        /// Numbers entities one at a time under each entity's own rule. Auto-repair rules first try
        /// to claim one free repair number per entity. Otherwise the next sequence number is taken
        /// with GetBillFlowNo. Entities whose rule has no rows add no item, so the list can be
        /// shorter than dataEntities.
        /// </summary>
        private List<string> BatchGetByNormal(DynamicObject[] dataEntities, DataTable tbRuleEntrys)
        {
            List<string> resultList = new List<string>();
            HashSet<string> records = new HashSet<string>();
            for (int i = 0; i < dataEntities.Length; i++)
            {
                string billCode = string.Empty;
                var dataobj = dataEntities[i];
                var curRules = GetCurRuleEntry(string.Empty, dataobj, tbRuleEntrys);
                if (curRules.Length > 0)
                {
                    string curRuleID = curRules[0]["FRULEID"].ToString();
                    // A DBNull cell gives an empty string, so the flag is true only for "1".
                    bool isAutobillNo = curRules[0]["FISAUTOBILLNO"] != null && curRules[0]["FISAUTOBILLNO"].ToString() == "1";
                    CodeRuleSeqProject seqField = BillCodeRuleHelper.CreateCodeRuleSeqProject(this.Context, Businessinfo, dataobj, curRuleID);
                    string hashKey = string.Format("{0}_{1}", curRuleID, seqField.FlowCodeByValue);
                    if (isAutobillNo && !records.Contains(hashKey))
                    {
                        //修补编码资源是有限的，取数量1保证每个分组进入这个逻辑
                        var repairNos = GetRepairFlowNos(curRuleID, seqField.FlowCodeByValue, 1);
                        // An empty pool for this rule and by-value is remembered in records. Later
                        // entities in the same group then skip the database claim.
                        if (repairNos.Count == 0)
                        {
                            records.Add(hashKey);
                        }
                        else
                        {
                            billCode = CreateBillNo(repairNos[0], seqField);
                        }
                    }
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(billCode))
                    {
                        string numberPattern = seqField.NumberValue;
                        // Passing true asks GetBillFlowNo for the next flow string. Key holds the
                        // formatted text substituted below.
                        string flowNo = BillCodeRuleHelper.GetBillFlowNo(Context, seqField, true).Key;
                        billCode = numberPattern.Replace(seqField.PlaceHolder, flowNo);
                    }
                    resultList.Add(billCode);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Rule precedence is: the given rule, then the entity's bill type rule, then the default
        /// rule. Returns that rule's rows, which is empty when none match, for example when there
        /// is no default and no bill type rule.
        /// </summary>
        private DataRow[] GetCurRuleEntry(string specificCodeRule, DynamicObject dataobj, DataTable tbRuleEntrys)
        {
            string ruleId = string.Empty;
            var drs = tbRuleEntrys.Select("FISDEFAULT = '1'");
            if (drs.Length > 0)
            {
                ruleId = drs[0]["FRULEID"].ToString();
            }
            string curRuleID = ruleId;
            BillTypeField billTypeField = Businessinfo.GetBillTypeField();
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(specificCodeRule))
            {
                if (billTypeField != null)
                {
                    string ruleId2 = GetCodeRuleByBillType(billTypeField, dataobj);
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId2))
                    {
                        curRuleID = ruleId2;
                    }
                }
            }
            else
            {
                curRuleID = specificCodeRule;
            }
            return tbRuleEntrys.Select(string.Format(" FRULEID = '{0}'", curRuleID));
        }

        /// <summary>
        /// Numbers a batch without writing to the entities. A rule shared by the whole batch and
        /// free of per-value or repair settings is drawn as one block. Anything else is numbered
        /// entity by entity.
        /// </summary>
        public List<string> BatchGetBillNo(DynamicObject[] dataEntities)
        {
            List<string> resultList = new List<string>();
            if (dataEntities == null || dataEntities.Length == 0)
                return resultList;

            Form billForm = Businessinfo.GetForm();
            DataTable tbRuleEntrys = BillCodeRuleHelper.GetRuleEntrysByFormID(this.Context, billForm.Id);
            if (tbRuleEntrys == null || tbRuleEntrys.Rows.Count == 0)
            {
                return resultList;
            }
            string uniqueSequence = GetUniqueCodeRule(tbRuleEntrys);
            bool uniqueByValue = IsUniqueByValue(tbRuleEntrys, uniqueSequence);
            if (uniqueByValue)
            {
                resultList = BatchGetBySequence(dataEntities, tbRuleEntrys, uniqueSequence);
            }
            else
            {
                resultList = BatchGetByNormal(dataEntities, tbRuleEntrys);
            }
            return resultList;
        }

        #endregion

        #region 编码生成

        /// <summary>
        /// Without a specific rule, or when UpdateMaxNum is requested, this routes to the
        /// option-driven path as a save-time request. Otherwise each entity is numbered directly
        /// from the given rule, duplicate-checked and written into the field. Returns null for no
        /// entities or no rule rows.
        /// </summary>
        public List<BillNoInfo> GetBillNo(DynamicObject[] dataEntities, bool isUpdateMaxNum, Field specifiedField, List<string> lstOriBillNo, string specifiedCodeRule = "")
        {
            if (ObjectUtils.IsNullOrEmpty(specifiedCodeRule) || isUpdateMaxNum)
            {
                var options = new Dictionary<string, object>();
                options.Add("CodeTime", 1);
                options.Add("UpdateMaxNum", isUpdateMaxNum);
                return GetBillNo(dataEntities, specifiedField, lstOriBillNo, options, specifiedCodeRule);
            }
            if (dataEntities == null || dataEntities.Length < 1)
            {
                return null;
            }
            List<BillNoInfo> billNoInfos = new List<BillNoInfo>();
            Field field = Businessinfo.GetBillNoField();
            if (specifiedField != null)
            {
                field = specifiedField;
            }
            // Only rows of the specified rule are loaded. Neither the default rule nor bill types
            // take part here.
            DataTable ruleTable = BillCodeRuleHelper.GetSpecificRuleEntrys(this.Context, Businessinfo.GetForm().Id, specifiedCodeRule);
            if (ruleTable == null || ruleTable.Rows.Count < 1)
            {
                return null;
            }
            int count = dataEntities.Length;
            string[] billNos = new string[count];
            DataRow[] rows = ruleTable.Select();
            for (int i = 0; i < count; i++)
            {
                DynamicObject dataObj = dataEntities[i];
                if (!((DataEntityBase)dataObj).DataEntityState.FromDatabase || ObjectUtils.IsNullOrEmpty(billNos[i]))
                {
                    if (rows.Length <= 0)
                    {
                        billNos[i] = null;
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(billNos[i]))
                    {
                        // The project is rebuilt per entity because the by-value comes from each
                        // entity's data.
                        CodeRuleSeqProject seqField = new CodeRuleSeqProject(Context, Businessinfo, dataObj, rows);
                        decimal maxValue = BillCodeRuleHelper.GetMaxValue(Context, seqField);
                        // Entity i gets an offset of i + 1 increments over the maximum read for
                        // it. With a maximum of 50 and increment 1, three entities give 51, 52 and
                        // 53.
                        decimal flowValue = maxValue + seqField.FlowIncrement * (i + 1);
                        billNos[i] = GetBillNo(dataObj, field, rows, seqField, flowValue);
                    }
                    else
                    {
                        billNos[i] = null;
                    }
                }
            }
            for (int j = 0; j < billNos.Length; j++)
            {
                BillNoInfo billNoInfo = new BillNoInfo();
                if (billNos[j] != null)
                {
                    bool isDefault = billNos[j] == DEFAULTBILLNO;
                    billNoInfo.BillNo = (isDefault ? string.Empty : billNos[j]);
                    billNoInfo.EmptyTip = (isDefault ? SAVECREATETIP : string.Empty);
                }
                billNoInfos.Add(billNoInfo);
            }
            return billNoInfos;
        }

        public List<BillNoInfo> GetBillNo(DynamicObject[] dataEntities, bool isUpdateMaxNum, string specifiedCodeRule = "")
        {
            return GetBillNo(dataEntities, isUpdateMaxNum, null, null, specifiedCodeRule);
        }

        /// <summary>
        /// Counts rule rows for the form whose FISDEFAULT is anything other than '0'. Rows with a
        /// NULL flag are not counted.
        /// </summary>
        internal bool HasDefaultBillCodeRule(string formId)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT COUNT(1) FROM T_BAS_BILLCODERULE WHERE FBILLFORMID = @FBILLFORMID AND FISDEFAULT <> '0'");
            var parameter = new SqlParam[] { new SqlParam("@FBILLFORMID", BOS.KDDbType.AnsiString, formId) };
            return DBUtils.ExecuteScalar<int>(this.Context, strSql.ToString(), 0, parameter) > 0;
        }

        /// <summary>
        /// Stores the rule's current template and code-by data on its T_BAS_BILLCODES row for this
        /// by-value, in a separate transaction. A blank by-value means there is no row to address,
        /// so nothing is written.
        /// </summary>
        private void UpdateBillCode(CodeRuleSeqProject rule)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(rule.FlowCodeByValue))
            {
                return;
            }
            string sql = @"UPDATE T_BAS_BILLCODES SET FBILLNOTEMPLATE=@FBILLNOTEMPLATE,FCODEBYDATA =@FCODEBYDATA
                           WHERE FRULEID=@FRULEID AND FBYVALUE=@FBYVALUE ";
            var exeSqlParameters = new List<SqlParam>()
            {
                new SqlParam("@FBILLNOTEMPLATE", BOS.KDDbType.String, rule.NumberValue),
                new SqlParam("@FRuleID", BOS.KDDbType.AnsiString, rule.RuleID),
                new SqlParam("@FBYVALUE", BOS.KDDbType.String, rule.FlowCodeByValue),
                new SqlParam("@FCODEBYDATA", BOS.KDDbType.String, BillCodeRuleHelper.GetCodebyData(rule))
            };
            using (KDTransactionScope tmp = new KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                DBUtils.Execute(this.Context, sql, exeSqlParameters);
                tmp.Complete();
            }
        }

        /// <summary>
        /// Formats a given flow value into the template. No duplicate check is made and nothing is
        /// written to an entity, which suits GetListBillNO, where no entity exists.
        /// </summary>
        private string GetBillNo(DataRow[] codeRuleEntrys, CodeRuleSeqProject seqField, decimal maxValue)
        {
            var numberValue = seqField.NumberValue;
            var flowNoValue = BillCodeRuleHelper.GetBillFlowNo(this.Context, seqField, maxValue).Key;
            var billno = numberValue.Replace(seqField.PlaceHolder, flowNoValue);
            return billno;
        }

        /// <summary>
        /// Generates a new sequence number for one entity. With UpdateMaxNum, the number comes from
        /// GetBillFlowNo with true; otherwise -1 is passed. The result is cut to the field's
        /// maximum length. For the bill number field it is checked against saved bills, with a
        /// distinct error when the clash arose from truncation, and then written into the entity.
        /// </summary>
        private string GetBillNo(DynamicObject dataEntity, Field billNoField, DataRow[] codeRuleEntrys, Dictionary<string, object> dctInfo)
        {
            if (dataEntity == null || codeRuleEntrys == null || !codeRuleEntrys.Any())
            {
                return null;
            }
            CodeRuleSeqProject seqField = new CodeRuleSeqProject(this.Context, Businessinfo, dataEntity, codeRuleEntrys);
            string numberValue = seqField.NumberValue;
            bool updateMaxValue = false;
            bool isValidateRepeat = false;
            // Any field other than the form's bill number field skips the duplicate check and the
            // assignment; only the value is returned.
            bool isSameBill = billNoField.Key.EqualsIgnoreCase(Businessinfo.GetBillNoField().Key);
            object optionValue;

            if (dctInfo != null)
            {
                if (dctInfo.TryGetValue("UpdateMaxNum", out optionValue))
                {
                    updateMaxValue = Convert.ToBoolean(optionValue);
                }
                if (dctInfo.TryGetValue(ValidateRepeatDisabledKey, out optionValue))
                {
                    // The flag is true when duplicate checking is disabled. Despite its name,
                    // isValidateRepeat == true skips the check.
                    isValidateRepeat = Convert.ToBoolean(optionValue);
                }
            }

            // A template without the placeholder is used literally, so every entity would receive
            // the same text.
            if (numberValue.Contains(seqField.PlaceHolder))
            {
                string flowNoValue;
                if (updateMaxValue)
                {
                    var tempResult = BillCodeRuleHelper.GetBillFlowNo(this.Context, seqField, true);
                    flowNoValue = tempResult.Key;
                }
                else
                {
                    flowNoValue = BillCodeRuleHelper.GetBillFlowNo(this.Context, seqField, (-1)).Key;
                }
                numberValue = numberValue.Replace(seqField.PlaceHolder, flowNoValue);
            }

            // Truncation happens before the duplicate check, so the check tests the value that
            // will actually be stored.
            bool isOverstep = GetBillNoByCheckScope(billNoField, ref numberValue);

            if (!isSameBill)
            {
                return numberValue;
            }

            if (!isValidateRepeat)
            {
                if (isOverstep)
                {
                    if (ReCheckExistBillNo(dataEntity, billNoField, numberValue, seqField))
                    {
                        throw new KDBusinessException("", ResManager.LoadKDString("单据编号长度超过限制后被自动截取,但系统中存在相同编号的单据,\r\n请与系统管理员联系,调整编码规则。", "002002030001723", SubSystemType.BASE));
                    }
                }
                else
                {
                    if (ReCheckExistBillNo(dataEntity, billNoField, numberValue, seqField))
                    {
                        throw new KDDuplicateNoException("", string.Format(ResManager.LoadKDString("单据编号为'{0}'存在编码重复,请尝试重新保存或修改编码规则！", "002002030032503", SubSystemType.BASE), numberValue));
                    }
                }
            }

            dataEntity[billNoField.PropertyName] = numberValue;

            return numberValue;
        }

        /// <summary>
        /// Same as the options overload, except the flow value is given and the duplicate check
        /// always runs. Used by the specific-rule path, which computes flow values itself.
        /// </summary>
        private string GetBillNo(DynamicObject dataEntity, Field billNoField, DataRow[] codeRuleEntrys, CodeRuleSeqProject seqField, decimal maxValue)
        {
            if (dataEntity == null || codeRuleEntrys == null || !codeRuleEntrys.Any())
            {
                return null;
            }

            string numberValue = seqField.NumberValue;
            var flowNoValue = BillCodeRuleHelper.GetBillFlowNo(this.Context, seqField, maxValue).Key;
            numberValue = numberValue.Replace(seqField.PlaceHolder, flowNoValue);
            bool isSameBill = billNoField.Key.EqualsIgnoreCase(Businessinfo.GetBillNoField().Key);
            bool isOverstep = GetBillNoByCheckScope(billNoField, ref numberValue);
            if (!isSameBill)
            {
                return numberValue;
            }
            if (isOverstep)
            {
                if (ReCheckExistBillNo(dataEntity, billNoField, numberValue, seqField))
                {
                    throw new KDBusinessException("", ResManager.LoadKDString("单据编号长度超过限制后被自动截取,但系统中存在相同编号的单据,\r\n请与系统管理员联系,调整编码规则。", "002002030001723", SubSystemType.BASE));
                }
            }
            else
            {
                if (ReCheckExistBillNo(dataEntity, billNoField, numberValue, seqField))
                {
                    throw new KDDuplicateNoException("", string.Format(ResManager.LoadKDString("单据编号为'{0}'存在编码重复,请尝试重新保存或修改编码规则！", "002002030032503", SubSystemType.BASE), numberValue));
                }
            }

            dataEntity[billNoField.PropertyName] = numberValue;

            return numberValue;
        }

        /// <summary>
        /// Applies the field's length scope. Unparsable limits count as 0, and both being 0 means
        /// no limit. A value longer than max is cut to max characters and true is returned. Shorter
        /// or in-range values are left as they are. For example, with max 10 the 13-character
        /// "ABC-000000123" becomes "ABC-000000".
        /// </summary>
        private bool GetBillNoByCheckScope(Field field, ref string value)
        {
            int max = 0;
            int min = 0;
            string strMax = field.GetMaxDataScope();
            string strMin = field.GetMinDataScope();
            int.TryParse(strMax, out max);
            int.TryParse(strMin, out min);

            // A null value counts as length 0.
            int length = value == null ? 0 : value.ToString()?.Length ?? 0;
            if (max == 0 && min == 0)
            {
                //不需要截取
            }
            else if (length >= min && length <= max)
            {
                //不需要截取
            }
            else if (length > max)
            {
                value = value.Substring(0, max);
                return true;
            }

            //不需要截取
            return false;
        }

        /// <summary>
        /// 判断当前单据是否允许编码重复.
        /// 规则：
        /// 1.保存操作上勾选了编码、数值型字段检验
        /// 2.同时单据编码对应的字段为该检验类型
        /// 满足以上规则的单据都认定为编码唯一.
        /// </summary>
        /// <returns></returns>
        private bool IsUniqueBillNo(Field billNoField)
        {
            // Without form operations, or without a save operation, the form has no duplicate rule
            // on the number.
            if (Businessinfo.GetForm().FormOperations == null)
            {
                return false;
            }
            FormOperation saveOperation = Businessinfo.GetForm().FormOperations.FirstOrDefault(f => f.OperationId == FormOperation.Operation_Save);
            if (saveOperation == null)
            {
                return false;
            }
            // 取出重复检验的检验方案.
            List<AbstractValidation> fieldRepeats = saveOperation.Validations.Where(f => f is FieldRepeatValidation && f.IsUsed).ToList();
            if (fieldRepeats.Count <= 0)
            {
                return false;
            }
            foreach (var validation in fieldRepeats)
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(validation.Express))
                {
                    continue;
                }
                var temp = validation.Express.Split(';');
                // The expression must have exactly one ';'-separated part. Its text after the
                // first ':' must equal the bill number field key, ignoring case. So "H:FBillNo"
                // matches a field keyed FBillNo, while "H:FBillNo;H:FDate" does not.
                if (temp.Length > 0 && temp.Length <= 1)
                {
                    var express = temp[0];
                    if (express.Length > 0 && express.IndexOf(':') > 0
                        && express.Split(':')[1].EqualsIgnoreCase(billNoField.Key))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 判断编码字段是否重复
        /// </summary>
        /// <param name="billNo"></param>
        public bool ReCheckExistBillNo(DynamicObject dataEntity, Field billNoField, string billNo, CodeRuleSeqProject project)
        {
            // Checks whether another saved bill already has billNo. The base query selects the
            // number and primary key from the field's entity table. A missing table or key name
            // returns false.
            Form billForm = Businessinfo.GetForm();
            string tableName = billNoField.Entity.TableName;
            string pkField = billForm.PkFieldName;
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(pkField))
            {
                return false;
            }
            List<SqlParam> param = new List<SqlParam>();
            SqlParam param0 = new SqlParam("@BillNo", KDDbType.AnsiString, billNo);
            param.Add(param0);
            string sqlQuery = string.Format("SELECT T0.{0},T0.{1} FROM {2} T0", billNoField.FieldName, pkField, tableName);
            StringBuilder tableBuilder = new StringBuilder();
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat(" WHERE T0.{0} = @BillNo", billNoField.FieldName);
            // When the form has no duplicate validation on the number and the rule allows repeats
            // across by-values, a match only counts within the same by-values. Each code-by field
            // then adds an equality on this entity's value.
            if (!IsUniqueBillNo(billNoField) && project.AllowReapeatBillNo)
            {
                int index = 1;
                using (DynamicFormModelProxy proxy = DynamicFormModelHelper.CreateModelProxy(this.Context, Businessinfo, null))
                {
                    List<Field> codeByFields = project.CodeByFields;
                    proxy.DataObject = dataEntity;
                    foreach (Field field in codeByFields)
                    {
                        string paraName = "@" + field.Key;
                        // A field key already used as a parameter is skipped so no condition is
                        // added twice.
                        if (param.Any(f => StringUtils.EqualsIgnoreCase(f.Name, paraName)))
                        {
                            continue;
                        }
                        // Text and combo fields, other than bill number and base property fields,
                        // are compared on their value. A blank value adds no condition, which
                        // widens the match.
                        if (field is TextField || field is ComboField)
                        {
                            if (!(field is BillNoField) && !(field is BasePropertyField))
                            {
                                var value = proxy.GetValue(field);
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
                                {
                                    continue;
                                }
                                SqlParam param1 = new SqlParam(paraName, KDDbType.String, value);
                                param.Add(param1);
                                // Header columns without a suffix are compared on T0. Any other
                                // column is joined from its own table by primary key under the
                                // next alias (T1, T2, ...).
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.Suffix) && field.Entity is HeadEntity)
                                {
                                    queryBuilder.AppendFormat(" AND T0.{0} = {1}", field.FieldName, paraName);
                                }
                                else
                                {
                                    tableBuilder.AppendFormat(" LEFT JOIN {0} AS T{1} ON T0.{2} = T{1}.{2}", field.TableName, index, pkField);
                                    queryBuilder.AppendFormat(" AND T{0}.{1} = {2}", index, field.FieldName, paraName);
                                    index++;
                                }
                                continue;
                            }
                        }
                        // Dates are compared as yyyy-MM-dd text, so time parts are ignored. A
                        // value that can't be parsed adds no condition.
                        if (field is DateTimeField)
                        {
                            var value = proxy.GetValue(field);
                            DateTime dt;
                            if (value != null && DateTime.TryParse(value.ToString(), out dt))
                            {
                                SqlParam param1 = new SqlParam(paraName, KDDbType.String, dt.ToString("yyyy-MM-dd"));
                                param.Add(param1);
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.Suffix) && field.Entity is HeadEntity)
                                {
                                    queryBuilder.AppendFormat(" AND TOCHAR(T0.{0},'YYYY-MM-DD') = {1}", field.FieldName, paraName);
                                }
                                else
                                {
                                    tableBuilder.AppendFormat(" LEFT JOIN {0} AS T{1} ON T0.{2} = T{1}.{2}", field.TableName, index, pkField);
                                    queryBuilder.AppendFormat(" AND TOCHAR(T{0}.{1},'YYYY-MM-DD') = {2}", index, field.FieldName, paraName);
                                    index++;
                                }
                            }
                        }
                        else if (field is ILookUpField || field is BillTypeField)
                        {
                            // User fields and multi-select base data fields are skipped. Any other
                            // lookup that isn't a BaseDataField ends the loop, so fields listed
                            // after it add no condition.
                            if (!(field is UserField) && !(field is MulBaseDataField))
                            {
                                if (field is BaseDataField)
                                {
                                    BaseDataField baseDataField = field as BaseDataField;
                                    object value = null;
                                    // A header field reads the reference id from the entity
                                    // itself. A sub-header field reads it from the first row of
                                    // the collection named by EntryName. Other entity kinds leave
                                    // the value null and add no condition.
                                    if (baseDataField.Entity is HeadEntity && dataEntity.DynamicObjectType.Properties.Contains(baseDataField.RefIDDynamicProperty.Name))
                                        value = baseDataField.RefIDDynamicProperty.GetValue(dataEntity);
                                    else if (baseDataField.Entity is SubHeadEntity)
                                    {
                                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(baseDataField.Entity.EntryName))
                                            continue;

                                        var temp = dataEntity[baseDataField.Entity.EntryName];
                                        DynamicObject dynObj = (temp as DynamicObjectCollection)[0];
                                        if (dynObj.DynamicObjectType.Properties.Contains(baseDataField.RefIDDynamicProperty.Name))
                                            value = baseDataField.RefIDDynamicProperty.GetValue(dynObj);
                                    }
                                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
                                    {
                                        // Reference ids are bound as Int64 unless the id property
                                        // is a string, in which case they are bound as AnsiString.
                                        KDDbType temp = KDDbType.Int64;
                                        if (baseDataField.RefIDDynamicProperty.PropertyType.FullName == typeof(String).FullName)
                                        {
                                            temp = KDDbType.AnsiString;
                                        }
                                        SqlParam param1 = new SqlParam(paraName, temp, value);
                                        param.Add(param1);
                                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.Suffix) && baseDataField.Entity is HeadEntity)
                                        {
                                            queryBuilder.AppendFormat(" AND T0.{0} = {1}", field.FieldName, paraName);
                                        }
                                        else
                                        {
                                            tableBuilder.AppendFormat(" LEFT JOIN {0} AS T{1} ON T0.{2} = T{1}.{2}", field.TableName, index, pkField);
                                            queryBuilder.AppendFormat(" AND T{0}.{1} = {2}", index, field.FieldName, paraName);
                                            index++;
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The joins must come between the FROM clause and the WHERE text, which is why the
            // query is assembled in this order.
            string query = sqlQuery + tableBuilder + queryBuilder;
            DataTable objs = DBUtils.ExecuteDataSet(this.Context, CommandType.Text, query, param).Tables[0];
            if (objs != null && objs.Rows.Count > 0)
            {
                // 新增,编码重复
                if (!((DataEntityBase)dataEntity).DataEntityState.FromDatabase)
                {
                    return true;
                }

                // 修改 编码重复
                for (var i = 0; i < objs.Rows.Count; i++)
                {
                    // For a saved bill, only a row whose primary key differs from this entity's Id
                    // counts. Both are compared as strings.
                    if (ObjectUtils.Object2String(objs.Rows[i][pkField]) != ObjectUtils.Object2String(dataEntity["Id"]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Obsolete form of the duplicate check that takes the code-by fields directly and always
        /// applies them. The first text field with a non-blank value adds its condition and ends
        /// the loop. Date suffix handling here doesn't require a header entity.
        /// </summary>
        [Obsolete]
        public bool ReCheckExistBillNo(DynamicObject dataEntity, Field billNoField, string billNo, List<Field> codeByFields)
        {
            Form billForm = Businessinfo.GetForm();
            string tableName = billNoField.Entity.TableName;
            string pkField = billForm.PkFieldName;
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(pkField))
            {
                return false;
            }
            List<SqlParam> param = new List<SqlParam>();
            SqlParam param0 = new SqlParam("@BillNo", KDDbType.AnsiString, billNo);
            param.Add(param0);
            string sqlQuery = string.Format("SELECT T0.{0},T0.{1} FROM {2} T0", billNoField.FieldName, pkField, tableName);
            StringBuilder tableBuilder = new StringBuilder();
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat(" WHERE T0.{0} = @BillNo", billNoField.FieldName);
            int index = 1;
            using (DynamicFormModelProxy proxy = DynamicFormModelHelper.CreateModelProxy(this.Context, Businessinfo, null))
            {
                proxy.DataObject = dataEntity;
                foreach (Field field in codeByFields)
                {
                    string paraName = "@" + field.Key;
                    if (param.Any(f => StringUtils.EqualsIgnoreCase(f.Name, paraName)))
                    {
                        continue;
                    }
                    if (field is TextField && !(field is BillNoField) && !(field is BasePropertyField))
                    {
                        var value = proxy.GetValue(field);
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
                        {
                            continue;
                        }
                        SqlParam param1 = new SqlParam(paraName, KDDbType.String, value);
                        param.Add(param1);
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.Suffix))
                        {
                            queryBuilder.AppendFormat(" AND T0.{0} = {1}", field.FieldName, paraName);
                            break;
                        }
                        tableBuilder.AppendFormat(" LEFT JOIN {0} AS T{1} ON T0.{2} = T{1}.{2}", field.TableName, index, pkField);
                        queryBuilder.AppendFormat(" AND T{0}.{1} = {2}", index, field.FieldName, paraName);
                        index++;
                        break;
                    }
                    else if (field is DateTimeField)
                    {
                        var value = proxy.GetValue(field);
                        DateTime dt;
                        if (value != null && DateTime.TryParse(value.ToString(), out dt))
                        {
                            SqlParam param1 = new SqlParam(paraName, KDDbType.String, dt.ToString("yyyy-MM-dd"));
                            param.Add(param1);
                            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.Suffix))
                            {
                                queryBuilder.AppendFormat(" AND TOCHAR(T0.{0},'YYYY-MM-DD') = {1}", field.FieldName, paraName);
                            }
                            else
                            {
                                tableBuilder.AppendFormat(" LEFT JOIN {0} AS T{1} ON T0.{2} = T{1}.{2}", field.TableName, index, pkField);
                                queryBuilder.AppendFormat(" AND TOCHAR(T{0}.{1},'YYYY-MM-DD') = {2}", index, field.FieldName, paraName);
                                index++;
                            }
                        }
                    }
                    else if (field is ILookUpField || field is BillTypeField)
                    {
                        if (!(field is UserField) && !(field is MulBaseDataField))
                        {
                            if (field is BaseDataField)
                            {
                                BaseDataField baseDataField = field as BaseDataField;
                                object value = null;
                                if (baseDataField.Entity is HeadEntity && dataEntity.DynamicObjectType.Properties.Contains(baseDataField.RefIDDynamicProperty.Name))
                                    value = baseDataField.RefIDDynamicProperty.GetValue(dataEntity);
                                else if (baseDataField.Entity is SubHeadEntity)
                                {
                                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(baseDataField.Entity.EntryName))
                                        continue;

                                    var temp = dataEntity[baseDataField.Entity.EntryName];
                                    DynamicObject dynObj = (temp as DynamicObjectCollection)[0];
                                    if (dynObj.DynamicObjectType.Properties.Contains(baseDataField.RefIDDynamicProperty.Name))
                                        value = baseDataField.RefIDDynamicProperty.GetValue(dynObj);
                                }
                                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
                                {
                                    KDDbType db = KDDbType.Int64;
                                    if (baseDataField.RefIDDynamicProperty.PropertyType.FullName == typeof(String).FullName)
                                    {
                                        db = KDDbType.AnsiString;
                                    }
                                    SqlParam param1 = new SqlParam(paraName, db, value);
                                    param.Add(param1);
                                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.Suffix) && baseDataField.Entity is HeadEntity)
                                    {
                                        queryBuilder.AppendFormat(" AND T0.{0} = {1}", field.FieldName, paraName);
                                    }
                                    else
                                    {
                                        tableBuilder.AppendFormat(" LEFT JOIN {0} AS T{1} ON T0.{2} = T{1}.{2}", field.TableName, index, pkField);
                                        queryBuilder.AppendFormat(" AND T{0}.{1} = {2}", index, field.FieldName, paraName);
                                        index++;
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }

            string query = sqlQuery + tableBuilder + queryBuilder;
            DataTable objs = DBUtils.ExecuteDataSet(this.Context, CommandType.Text, query, param).Tables[0];
            if (objs != null && objs.Rows.Count > 0)
            {
                // 新增,编码重复
                if (!((DataEntityBase)dataEntity).DataEntityState.FromDatabase)
                {
                    return true;
                }

                // 修改 编码重复
                for (var i = 0; i < objs.Rows.Count; i++)
                {
                    if (ObjectUtils.Object2String(objs.Rows[i][pkField]) != ObjectUtils.Object2String(dataEntity["Id"]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Obsolete check narrowed by at most one base data field. Multi-language number fields are
        /// queried in the table with the "_l" suffix, and false is returned when no other bill
        /// matches.
        /// </summary>
        [Obsolete]
        public bool ReCheckExistBillNo(DynamicObject dataEntity, Field billNoField, string billNo, BaseDataField codeByBaseDataField)
        {
            bool result = false;
            Form billForm = Businessinfo.GetForm();
            string tableName = billNoField.Entity.TableName;
            string pkField = billForm.PkFieldName;
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(pkField))
            {
                return result;
            }
            string strCodeByBaseDataField = string.Empty;
            SqlParam param1 = null;
            // The code-by condition applies only when the entity has the field's reference id
            // property and its value is non-blank.
            if (codeByBaseDataField != null && dataEntity != null &&
                dataEntity.DynamicObjectType.Properties.Contains(codeByBaseDataField.RefIDDynamicProperty))
            {
                var value = codeByBaseDataField.RefIDDynamicProperty.GetValue(dataEntity);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
                {
                    KDDbType db = KDDbType.Int64;
                    if (codeByBaseDataField.RefIDDynamicProperty.PropertyType.FullName == typeof(String).FullName)
                    {
                        db = KDDbType.AnsiString;
                    }
                    param1 = new SqlParam("@CodeByField", db, value);
                    strCodeByBaseDataField = string.Format(" AND {0}=@CodeByField", codeByBaseDataField.FieldName);
                }
            }

            List<SqlParam> param = new List<SqlParam>();
            SqlParam param0 = new SqlParam("@FNumber", KDDbType.AnsiString, billNo.Replace("'", "''"));
            param.Add(param0);
            if (param1 != null)
            {
                param.Add(param1);
            }
            string sqlCheck = string.Format("({0} = @FNumber {1} )", billNoField.FieldName, strCodeByBaseDataField);
            string sqlQuery = string.Format("SELECT {0},{1} FROM {2} WHERE {3} ", billNoField.FieldName, pkField, tableName, sqlCheck);
            if (billNoField is MultiLangTextField)
            {
                sqlQuery = string.Format("SELECT {0},{1} FROM {2}_l WHERE {3} ", billNoField.FieldName, pkField, tableName, sqlCheck);
            }
            DataTable objs = DBUtils.ExecuteDataSet(this.Context, sqlQuery, param).Tables[0];
            if (objs != null && objs.Rows.Count > 0)
            {
                if (!((DataEntityBase)dataEntity).DataEntityState.FromDatabase)
                {
                    return true;
                }

                for (var i = 0; i < objs.Rows.Count; i++)
                {
                    if (ObjectUtils.Object2String(objs.Rows[i][pkField]) != ObjectUtils.Object2String(dataEntity["Id"]))
                    {
                        return true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies each entity's current number into billNos at the same index, with blank values
        /// stored as an empty string. The method returns without copying when metadata, entities,
        /// table name or primary key name are missing.
        /// </summary>
        private void CheckBillNo(DynamicObject[] dataEntities, Field billNoField, string[] billNos)
        {
            if (Businessinfo == null || dataEntities == null || dataEntities.Length <= 0)
            {
                return;
            }
            if (billNos == null || billNos.Length < dataEntities.Length)
            {
                billNos = new string[dataEntities.Length];
            }
            string tableName = billNoField.Entity.TableName;
            string pkField = Businessinfo.GetForm().PkFieldName;
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(pkField))
            {
                return;
            }
            for (int i = 0; i < dataEntities.Length; i++)
            {
                DynamicObject dataObj = dataEntities[i];
                string no = (dataObj[billNoField.PropertyName] == null) ? string.Empty : dataObj[billNoField.PropertyName].ToString();
                if (string.IsNullOrWhiteSpace(no))
                {
                    billNos[i] = string.Empty;
                }
                else
                {
                    billNos[i] = no;
                }
            }
        }

        /// <summary>
        /// Returns the code rule named by the entity's bill type, or empty. The entity's bill type
        /// id is matched against BillTypeInfo by exact string equality, and the entry found
        /// supplies BillCodeRuleID["Id"].
        /// </summary>
        private string GetCodeRuleByBillType(BillTypeField billTypeField, DynamicObject dyObj)
        {
            string ruleId = string.Empty;
            if (billTypeField != null && billTypeField.BillTypeInfo.Count > 0)
            {
                DynamicObject oBillType = dyObj[billTypeField.PropertyName] as DynamicObject;
                if (oBillType != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(oBillType["Id"]))
                {
                    List<DynamicObject> lstBillType = billTypeField.BillTypeInfo;
                    DynamicObject billType = lstBillType.Find(p => p["Id"].ToString().Equals(oBillType["Id"].ToString()));
                    if (billType != null)
                    {
                        BillType objBillType = (BillType)billType;
                        if (objBillType.BillCodeRuleID != null && objBillType.BillCodeRuleID["Id"] != null)
                        {
                            ruleId = objBillType.BillCodeRuleID["Id"].ToString();
                        }
                    }
                }
            }
            return ruleId;
        }

        #endregion
    }
}
