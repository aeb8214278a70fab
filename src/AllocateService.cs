/*
 * Allocates base-data records to a destination organization, cancels such allocations, and checks
 * which base data referenced by source records is still missing in destination organizations.
 * Allocate and CancelAllocate load the records, let helper objects pick the ones to process, and
 * run them under a lock object shared through a static map. Requests with the same database, form,
 * creating organization and destination organization therefore run one at a time. Each check
 * method reads lookup-field ids from the source records and builds one SQL query per lookup form.
 * It writes the missing id and organization pairs into two temporary tables, one for string keys
 * and one for numeric keys, then reads summaries from them, so table creation must come before
 * filling and filling before reading.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 基础资料属性分配接口
    /// </summary>
    public class AllocateService : OperationService, IAllocateService
    {
        #region 签发、取消签发操作

        /// <summary>
        /// 签发操作
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="json"></param>
        /// <param name="operationNumber">分配操作编码</param>
        /// <returns></returns>
        public DataTable Issue(Context ctx, Kingdee.BOS.JSON.JSONObject json, string operationNumber)
        {
            // The operation number is not passed on; the helper gets only the context and the JSON
            // payload, and its table is returned as is.
            Issue ass = new Issue(ctx);
            return ass.Excute(ctx, json);
        }

        /// <summary>
        /// 取消签发操作
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="json"></param>
        /// <param name="operationNumber">分配操作编码</param>
        /// <returns></returns>
        public DataTable CancelIssue(Context ctx, Kingdee.BOS.JSON.JSONObject json, string operationNumber)
        {
            // As with Issue, the result is whatever the helper's Excute returns, and
            // operationNumber is not used.
            CancelIssue ass = new CancelIssue(ctx);
            return ass.Excute(ctx, json);
        }
        #endregion

        #region 取消分配操作

        /// <summary>
        /// Reached only from Allocate when the allocate type is CancelAllocate. It loads the
        /// records named by PkId, keeps the ones the helper reports as allocated, and cancels those
        /// under the same per-key lock that Allocate uses.
        /// </summary>
        private IOperationResult CancelAllocate(Context ctx, AllocateParameter allocateParameter)
        {
            MetadataXmlReader metaDataReader = new MetadataXmlReader(ctx);

            BusinessInfo businessInfo = allocateParameter.BusinessInfo;
            FormOperation operation = allocateParameter.BusinessInfo.GetForm().GetOperation(allocateParameter.OperationNumber);

            // An operation number that the form does not define stops the call with an exception,
            // before any record is loaded.
            if (operation == null)
            {
                throw new ApplicationException(ResManager.LoadKDString("表单未定义操作中未指定操作代码，不能进行取消分配。", "002002030007966", SubSystemType.BOS));
            }

            // The helper writes to the table named by GetAllocateTableName, and Initialize must
            // run before GetAllocatedOfbs and Excute are used.
            CancelAllocate calAllocate = new CancelAllocate(ctx, allocateParameter);
            calAllocate.AllocateTableName = GetAllocateTableName(businessInfo);

            calAllocate.Initialize(businessInfo, operation.Operation, null);

            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            DynamicObjectType dynamicObjectType = businessInfo.GetDynamicObjectType();
            DynamicObject[] arySourceDynamic = dataReader.Load(allocateParameter.PkId.ToArray(), dynamicObjectType);
            // Only records that the helper reports as allocated go on; the rest are dropped
            // without an error of their own.
            DynamicObject[] dynamicObjs = calAllocate.GetAllocatedOfbs(arySourceDynamic);

            IOperationResult result = new OperationResult()
            {
                IsSuccess = false,
                ValidationErrors = new List<ValidationErrorInfo>()
            };
            // When no record qualifies, Excute is not run and the result stays unsuccessful, with
            // one error per requested id. For PkId {5, 9} that gives two errors, with "5" and "9"
            // as both the id and the number.
            if (dynamicObjs.Length == 0)
            {
                foreach (var id in allocateParameter.PkId)
                {
                    result.ValidationErrors.Add(new ValidationErrorInfo("0", id.ToString(), 0, 0, id.ToString(), 
                        ResManager.LoadKDString("取消分配失败", "002002030026350", SubSystemType.BOS), 
                        ResManager.LoadKDString("系统提示", "002014030004822", SubSystemType.BOS)));
                }
            }
            else
            {
                // The key has the same layout as in Allocate, so an allocation and a cancel on the
                // same form and organization pair share one lock object and cannot run at the same
                // time.
                string lockKey = string.Format("{0}_{1}_{2}_{3}", ctx.DBId, businessInfo.GetForm().Id, allocateParameter.CreateOrgId, allocateParameter.DestOrgId);
                object lockObj;
                // The per-key lock object is created lazily. The second lookup inside lock
                // (dicObj) keeps two threads that both missed the first lookup from adding the
                // same key twice, which would give them different lock objects.
                if (!_lockObjDic.TryGetValue(lockKey, out lockObj))
                {
                    lock (dicObj)
                    {
                        if (!_lockObjDic.TryGetValue(lockKey, out lockObj))
                        {
                            lockObj = new object();
                            _lockObjDic.TryAdd(lockKey, lockObj);
                        }
                    }
                }
                // Only Excute runs under the lock; loading and filtering the records happen before
                // it, outside the lock.
                lock (lockObj)
                {
                    result = calAllocate.Excute(dynamicObjs.ToArray());
                }
            }

            #region 日志记录
            // The result is logged on both paths, including the early failure that has no
            // allocated records.
            AllocateLogger.LogResult(result, ctx, allocateParameter, "0");
            #endregion

            return result;
        }

        #endregion

        /// <summary>
        /// This map is shared across all instances and requests, and is read without dicObj. It is
        /// keyed as described in Allocate, and entries are only ever added, never removed.
        /// </summary>
        private static ConcurrentDictionary<string, object> _lockObjDic = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Guards only the add step of _lockObjDic, so that one lock object is made per key; the
        /// allocation work itself never runs under it.
        /// </summary>
        private static object dicObj = new object();



        /// <summary>
        /// Returns one result per lookup form and destination organization that has base data not
        /// yet present there, together with the number of such records. A blank CheckFields value
        /// gives an empty list and touches no table.
        /// </summary>
        public List<AllocateCheckResult> CheckDistriBDFields(Context ctx, AllocateCheckParameter para)
        {
            List<AllocateCheckResult> results = new List<AllocateCheckResult>();
            var checkFields = GetCheckFields(para);
            if (checkFields == null || checkFields.Length == 0)
            {
                return results;
            }

            // Maps each check field key that exists on the form to the set of base-data ids found
            // in the source records.
            Dictionary<string, HashSet<object>> fieldKeySIdDic = CollectFieldsSIds(ctx, para, checkFields);

            FindUnAllocateFields(results, fieldKeySIdDic, ctx, para);
            return results;
        }

        /// <summary>
        /// Builds a query for each distinct lookup form, not for each field, so two fields that
        /// point to the same form share one query and one id set. The queries are split by key
        /// type, because string and numeric ids go into different temporary tables and use
        /// different table-valued parameter types.
        /// </summary>
        private void FindUnAllocateFields(List<AllocateCheckResult> results, Dictionary<string, HashSet<object>> fieldKeySIdDic, Context ctx, AllocateCheckParameter para)
        {
            List<string> strAllocateSqls = new List<string>();
            List<string> intAllocateSqls = new List<string>();
            Dictionary<string, HashSet<object>> allocateFormKeys = new Dictionary<string, HashSet<object>>();
            Dictionary<string, EnumPkFieldType> masterIdTypeMap = new Dictionary<string, EnumPkFieldType>();
            if (fieldKeySIdDic.Count == 0)
            {
                return;
            }
            // Each key here came from CollectFieldsSIds, which keeps only fields found on the
            // form; their LookUpObject is read without a null check.
            foreach (var key in fieldKeySIdDic.Keys)
            {
                var field = para.CurBusinessInfo.GetField(key);
                var lookUpObj = (field as ILookUpField).LookUpObject;

                var sIds = fieldKeySIdDic[key];
                HashSet<object> allocatedIds;
                // A second field with the same lookup form only adds its ids. The set stored for
                // the first field is the one that grows, and no second query is built.
                if (allocateFormKeys.TryGetValue(lookUpObj.FormId, out allocatedIds))
                {
                    allocatedIds.UnionWith(sIds);
                }
                else
                {
                    allocateFormKeys.Add(lookUpObj.FormId, sIds);
                    masterIdTypeMap.Add(lookUpObj.FormId, lookUpObj.PkFieldType);
                    string startIdx;
                    string otherStartIdx;
                    List<string> allocateSqls;
                    // The split call's last argument differs between string and numeric keys, and
                    // the choice of list decides which temporary table the query's rows land in.
                    if (lookUpObj.PkFieldType == EnumPkFieldType.String)
                    {
                        startIdx = string.Format("fn_StrSplit(@{0}IDS,',',2)", lookUpObj.FormId);
                        otherStartIdx = string.Format("fn_StrSplit(@{0}OtherIDS,',',2)", lookUpObj.FormId);
                        allocateSqls = strAllocateSqls;
                    }
                    else
                    {
                        startIdx = string.Format("fn_StrSplit(@{0}IDS,',',1)", lookUpObj.FormId);
                        otherStartIdx = string.Format("fn_StrSplit(@{0}OtherIDS,',',1)", lookUpObj.FormId);
                        allocateSqls = intAllocateSqls;
                    }
                    // The org table expression is sized by the count of distinct destination
                    // organizations, while the parameter itself gets the full list, duplicates
                    // included.
                    var orgSplitSql = StringUtils.GetSqlWithCardinality(para.DestOrgIds.Distinct().Count(), "@" + lookUpObj.FormId + "OrgIDS", 1, true);
                    var otherOrgSplitSql = StringUtils.GetSqlWithCardinality(para.DestOrgIds.Distinct().Count(), "@" + lookUpObj.FormId + "OtherOrgIDS", 1, true);
                    // Single quotes in the form name are doubled because the name is embedded as a
                    // SQL string literal.
                    string formName = Convert.ToString(lookUpObj.Name).Replace("'", "''");
                    // Every id is paired with every destination organization. A left join then
                    // looks for a row in the same base-data table that has the same master id and
                    // that organization, and only pairs with no such row are kept. Example: ids
                    // mapping to master M and organizations {1, 2}, with a row for M in org 1,
                    // give one row (M, 2).
                    string sql = $@"
                    select distinct '{lookUpObj.FormId}' as FormId, '{formName}' as FormName, T0.FID, T0.FOrgId from 
                        (select T0.FID as FID, T1.FID as FOrgId from (select T0.{lookUpObj.MasterIdFieldName} as FID from {lookUpObj.TableName} T0 inner join TABLE({startIdx}) T1 on T0.{lookUpObj.PkFieldName} = T1.FID) T0, {orgSplitSql} T1) T0 left join 
                        (select {lookUpObj.MasterIdFieldName} as FID, {lookUpObj.OrgFieldName} as FOrgId from {lookUpObj.TableName} T0 join (select T0.{lookUpObj.MasterIdFieldName} as FID from {lookUpObj.TableName} T0 inner join TABLE({otherStartIdx}) T1 on T0.{lookUpObj.PkFieldName} = T1.FID) T1 on T0.{lookUpObj.MasterIdFieldName} = T1.FID join {otherOrgSplitSql} T2 on T0.{lookUpObj.OrgFieldName} = T2.FID) T1 
                        on T0.FID = T1.FID and T0.FOrgId = T1.FOrgId where T1.FID is null";
                    allocateSqls.Add(sql);
                }

            }
            // Each lookup form needs four parameters, because its query reads the id list and the
            // org list twice under different names. The names carry the form id, so the parameters
            // of several forms can sit in one statement.
            List<SqlParam> pars = new List<SqlParam>();
            List<SqlParam> sptrPars = new List<SqlParam>();
            foreach (var masterId in allocateFormKeys.Keys)
            {
                if (masterIdTypeMap[masterId] == EnumPkFieldType.String)
                {
                    pars.Add(new SqlParam(string.Format("@{0}IDS", masterId), KDDbType.udt_varchartable, allocateFormKeys[masterId].ToArray()));
                    pars.Add(new SqlParam(string.Format("@{0}OrgIDS", masterId), KDDbType.udt_inttable, para.DestOrgIds.ToArray()));
                    pars.Add(new SqlParam(string.Format("@{0}OtherIDS", masterId), KDDbType.udt_varchartable, allocateFormKeys[masterId].ToArray()));
                    pars.Add(new SqlParam(string.Format("@{0}OtherOrgIDS", masterId), KDDbType.udt_inttable, para.DestOrgIds.ToArray()));
                }
                else
                {
                    sptrPars.Add(new SqlParam(string.Format("@{0}IDS", masterId), KDDbType.udt_inttable, allocateFormKeys[masterId].ToArray()));
                    sptrPars.Add(new SqlParam(string.Format("@{0}OrgIDS", masterId), KDDbType.udt_inttable, para.DestOrgIds.ToArray()));
                    sptrPars.Add(new SqlParam(string.Format("@{0}OtherIDS", masterId), KDDbType.udt_inttable, allocateFormKeys[masterId].ToArray()));
                    sptrPars.Add(new SqlParam(string.Format("@{0}OtherOrgIDS", masterId), KDDbType.udt_inttable, para.DestOrgIds.ToArray()));
                }
            }

            // The temporary tables are created here on every call, so the names in para must not
            // already exist as tables.
            CreateTable(ctx, para);
            FillTempTable(intAllocateSqls, ctx, para.TempIntTable, sptrPars);
            FillTempTable(strAllocateSqls, ctx, para.TempStrTable, pars);

            FindUnAllocateFields(ctx, para.TempIntTable, results, false);
            FindUnAllocateFields(ctx, para.TempStrTable, results, true);
        }

        /// <summary>
        /// Summarizes one temporary table by form and organization: FCount is the number of missing
        /// records in each pair, and the ids themselves are not returned.
        /// </summary>
        private void FindUnAllocateFields(Context ctx, string tempTable, List<AllocateCheckResult> results, bool isStr)
        {

            // An empty table gives no rows and so adds no result.
            string sql = @"select FormId, FormName, FOrgId, COUNT(*) as FCount from {0} group by FormId, FormName, FOrgId ";

            string sqlStr = string.Format(sql, tempTable);
            using (var reader = DBUtils.ExecuteReader(ctx, sqlStr))
            {
                while (reader.Read())
                {
                    string formId = DBReaderUtils.GetString(reader, "FormId");
                    AllocateCheckResult result = new AllocateCheckResult();
                    result.FormId = formId;
                    result.FormName = DBReaderUtils.GetString(reader, "FormName");
                    result.FCount = Convert.ToInt32(reader["FCount"]);
                    result.FOrgId = Convert.ToInt64(reader["FOrgId"]);
                    results.Add(result);
                }
                reader.Close();
            }
        }


        /// <summary>
        /// Joins all queries of one key type with UNION ALL into one insert, so a single statement
        /// fills the table; with no queries it does nothing.
        /// </summary>
        private void FillTempTable(List<string> allocateSqls, Context ctx, string tempTable, List<SqlParam> sqlParams)
        {
            if (allocateSqls.Count == 0)
            {
                return;
            }
            // Placeholder {0} takes the joined queries and {1} the table name, so the arguments
            // below follow that order.
            string sql = @"Insert into {1} (FormId, FormName, FOrgId, FID) select FormId, FormName, FOrgId, FID from ({0}) T0 ";
            string sqlStr = string.Format(sql, string.Join(" Union All ", allocateSqls), tempTable);
            DBUtils.Execute(ctx, sqlStr, sqlParams);
        }

        /// <summary>
        /// The two tables differ only in the type of FID, which matches the key type of the queries
        /// that fill each one.
        /// </summary>
        private void CreateTable(Context ctx, AllocateCheckParameter para)
        {
            DBUtils.Execute(ctx, string.Format("create table {0}(FormId varchar(36), FormName varchar(255), FOrgId int, FID varchar(36))", para.TempStrTable));
            DBUtils.Execute(ctx, string.Format("create table {0}(FormId varchar(36), FormName varchar(255), FOrgId int, FID int)", para.TempIntTable));
        }

        /// <summary>
        /// Works like CheckDistriBDFields, but each result also carries the numbers of the missing
        /// base-data records in PKIDS rather than a count only.
        /// </summary>
        public List<AllocateCheckResult> CheckDistriBDFieldsForAutoAllocate(Context ctx, AllocateCheckParameter para)
        {
            List<AllocateCheckResult> results = new List<AllocateCheckResult>();
            var checkFields = GetCheckFields(para);
            if (checkFields == null || checkFields.Length == 0)
            {
                return results;
            }

            Dictionary<string, HashSet<object>> fieldKeySIdDic = CollectFieldsSIds(ctx, para, checkFields);

            FindUnAllocateFieldsForAutoAllocate(results, fieldKeySIdDic, ctx, para);
            return results;

        }

        /// <summary>
        /// Builds the same missing-pair queries as the other overload but adds each record's
        /// number. Here string-key parameters go to sptrPars and numeric ones to pars, and each
        /// list is paired with its matching table further down.
        /// </summary>
        private void FindUnAllocateFieldsForAutoAllocate(List<AllocateCheckResult> results, Dictionary<string, HashSet<object>> fieldKeySIdDic, Context ctx, AllocateCheckParameter para)
        {
            List<string> strAllocateSqls = new List<string>();
            List<string> intAllocateSqls = new List<string>();
            Dictionary<string, HashSet<object>> allocateFormKeys = new Dictionary<string, HashSet<object>>();
            Dictionary<string, EnumPkFieldType> masterIdTypeMap = new Dictionary<string, EnumPkFieldType>();
            if (fieldKeySIdDic.Count == 0)
            {
                return;
            }
            foreach (var key in fieldKeySIdDic.Keys)
            {
                var field = para.CurBusinessInfo.GetField(key);
                var lookUpObj = (field as ILookUpField).LookUpObject;

                var sIds = fieldKeySIdDic[key];
                HashSet<object> allocatedIds;
                if (allocateFormKeys.TryGetValue(lookUpObj.FormId, out allocatedIds))
                {
                    allocatedIds.UnionWith(sIds);
                }
                else
                {
                    allocateFormKeys.Add(lookUpObj.FormId, sIds);
                    masterIdTypeMap.Add(lookUpObj.FormId, lookUpObj.PkFieldType);
                    string startIdx;
                    string otherStartIdx;
                    List<string> allocateSqls;
                    if (lookUpObj.PkFieldType == EnumPkFieldType.String)
                    {
                        startIdx = string.Format("fn_StrSplit(@{0}IDS,',',2)", lookUpObj.FormId);
                        otherStartIdx = string.Format("fn_StrSplit(@{0}OtherIDS,',',2)", lookUpObj.FormId);
                        allocateSqls = strAllocateSqls;
                    }
                    else
                    {
                        startIdx = string.Format("fn_StrSplit(@{0}IDS,',',1)", lookUpObj.FormId);
                        otherStartIdx = string.Format("fn_StrSplit(@{0}OtherIDS,',',1)", lookUpObj.FormId);
                        allocateSqls = intAllocateSqls;
                    }
                    var orgSplitSql = StringUtils.GetSqlWithCardinality(para.DestOrgIds.Distinct().Count(), "@" + lookUpObj.FormId + "OrgIDS", 1, true);
                    var otherOrgSplitSql = StringUtils.GetSqlWithCardinality(para.DestOrgIds.Distinct().Count(), "@" + lookUpObj.FormId + "OtherOrgIDS", 1, true);
                    // Positional placeholders: {0} form id, {1} escaped form name, {2} table, {3}
                    // master id field, {4} and {6} the two id splits, {5} org field, {7} primary
                    // key field, {8} number field. The org table expressions are joined in before
                    // formatting, so any brace in them would be read as a format item.
                    string sql = @"
                    SELECT distinct '{0}' as FormId, '{1}' as FormName, T0.FID, T0.FOrgId, T0.FNumber 
                    FROM (
                            SELECT T0.FID as FID, T1.FID as FOrgId ,T0.FNumber as FNumber
                            FROM (
                                    select T0.{3} as FID,T0.{8} as FNumber from {2} T0 inner join TABLE({4}) T1 on T0.{7} = T1.FID) T0, " + orgSplitSql + @" T1
                                 ) T0 
                            LEFT JOIN 
                                (select {3} as FID, {5} as FOrgId from {2} T0 
                                 join (select T0.{3} as FID from {2} T0 INNER JOIN TABLE({6}) T1 on T0.{7} = T1.FID) T1 on T0.{3} = T1.FID 
                                 join " + otherOrgSplitSql + @" T2 on T0.{5} = T2.FID
                                ) T1 
                            ON T0.FID = T1.FID and T0.FOrgId = T1.FOrgId 
                    where T1.FID is null";
                    // The number comes from the id-matched row in the first derived table, so it
                    // is the number of the listed record, not of any row found for the
                    // organization.
                    string dealsql = string.Format(sql, lookUpObj.FormId, Convert.ToString(lookUpObj.Name).Replace("'", "''"), lookUpObj.TableName, lookUpObj.MasterIdFieldName, startIdx, lookUpObj.OrgFieldName, otherStartIdx, lookUpObj.PkFieldName, lookUpObj.NumberFieldName);
                    allocateSqls.Add(dealsql);
                }

            }
            List<SqlParam> pars = new List<SqlParam>();
            List<SqlParam> sptrPars = new List<SqlParam>();
            // Parameter names match the @{FormId}IDS, OrgIDS, OtherIDS and OtherOrgIDS names in
            // the query for the same form.
            foreach (var masterId in allocateFormKeys.Keys)
            {
                if (masterIdTypeMap[masterId] == EnumPkFieldType.String)
                {
                    sptrPars.Add(new SqlParam(string.Format("@{0}IDS", masterId), KDDbType.udt_varchartable, allocateFormKeys[masterId].ToArray()));
                    sptrPars.Add(new SqlParam(string.Format("@{0}OrgIDS", masterId), KDDbType.udt_inttable, para.DestOrgIds.ToArray()));
                    sptrPars.Add(new SqlParam(string.Format("@{0}OtherIDS", masterId), KDDbType.udt_varchartable, allocateFormKeys[masterId].ToArray()));
                    sptrPars.Add(new SqlParam(string.Format("@{0}OtherOrgIDS", masterId), KDDbType.udt_inttable, para.DestOrgIds.ToArray()));
                }
                else
                {
                    pars.Add(new SqlParam(string.Format("@{0}IDS", masterId), KDDbType.udt_inttable, allocateFormKeys[masterId].ToArray()));
                    pars.Add(new SqlParam(string.Format("@{0}OrgIDS", masterId), KDDbType.udt_inttable, para.DestOrgIds.ToArray()));
                    pars.Add(new SqlParam(string.Format("@{0}OtherIDS", masterId), KDDbType.udt_inttable, allocateFormKeys[masterId].ToArray()));
                    pars.Add(new SqlParam(string.Format("@{0}OtherOrgIDS", masterId), KDDbType.udt_inttable, para.DestOrgIds.ToArray()));
                }
            }

            // The tables include FNumber, so the two temporary tables for this check must not be
            // the ones used by CheckDistriBDFields in the same session.
            CreateTableForAutoAllocate(ctx, para);
            FillTempTableForAutoAllocate(intAllocateSqls, ctx, para.TempIntTable, pars);
            FillTempTableForAutoAllocate(strAllocateSqls, ctx, para.TempStrTable, sptrPars);


            FindUnAllocateFieldsForAutoAllocate(ctx, para.TempIntTable, results, false);
            FindUnAllocateFieldsForAutoAllocate(ctx, para.TempStrTable, results, true);
        }

        /// <summary>
        /// Each form and organization pair in the table becomes one result: FCount is its number
        /// of rows and PKIDS holds the numbers of those rows.
        /// </summary>
        private void FindUnAllocateFieldsForAutoAllocate(Context ctx, string tempTable, List<AllocateCheckResult> results, bool isStr)
        {
            string sqlPattern = @"select FormId,FormName,FOrgId,FNumber from {0} order by FormId,FOrgId";
            string sqlStr = string.Format(sqlPattern, tempTable);
            // These running values hold the current form and organization pair while rows are
            // read. Example rows (F,1,a), (F,1,b), (F,2,c) give two results: count 2 with [a,b]
            // and count 1 with [c].
            var FCount = 0;var formId = string.Empty; var formName = string.Empty; var FOrgId = 0L;var FNumbers = new List<object>();
            using (var reader = DBUtils.ExecuteReader(ctx, sqlStr))
            {
                while (reader.Read())
                {
                    // The rows come ordered by pair, so a new pair closes the result of the rows before it.
                    if (FCount > 0 && (formId != DBReaderUtils.GetString(reader, "FormId") || FOrgId != Convert.ToInt64(reader["FOrgId"])))
                    {
                        results.Add(new AllocateCheckResult { FormId = formId, FormName = formName, FCount = FCount, FOrgId = FOrgId, PKIDS = FNumbers });
                        FCount = 0; FNumbers = new List<object>();
                    }
                    FCount++;
                    formId = DBReaderUtils.GetString(reader, "FormId");
                    string FNumber = DBReaderUtils.GetString(reader, "FNumber");
                        FNumbers.Add(FNumber);
                    formName = DBReaderUtils.GetString(reader, "FormName");
                    FOrgId = Convert.ToInt64(reader["FOrgId"]);
                }
                reader.Close();
            }
            // An empty table leaves formId empty, so no result is added; otherwise the last pair is added here.
            if (!string.IsNullOrEmpty(formId))
            {
                AllocateCheckResult result = new AllocateCheckResult
                {
                    FormId = formId,
                    FormName = formName,
                    FCount = FCount,
                    FOrgId = FOrgId,
                    PKIDS = FNumbers
                };
                results.Add(result);
            }


        }


        private void FillTempTableForAutoAllocate(List<string> allocateSqls, Context ctx, string tempTable, List<SqlParam> sqlParams)
        {
            if (allocateSqls.Count == 0)
            {
                return;
            }
            string sql = @"Insert into {1} (FormId, FormName, FOrgId, FID, FNumber) select FormId, FormName, FOrgId, FID, FNumber from ({0}) T0 ";
            string sqlStr = string.Format(sql, string.Join(" Union All ", allocateSqls), tempTable);
            DBUtils.Execute(ctx, sqlStr, sqlParams);
        }

        private void CreateTableForAutoAllocate(Context ctx, AllocateCheckParameter para)
        {
            DBUtils.Execute(ctx, string.Format("create table {0}(FormId varchar(36), FormName varchar(255), FOrgId int, FID varchar(36), FNumber varchar(255))", para.TempStrTable));
            DBUtils.Execute(ctx, string.Format("create table {0}(FormId varchar(36), FormName varchar(255), FOrgId int, FID int, FNumber varchar(255))", para.TempIntTable));
        }

        /// <summary>
        /// Each field's set starts with one placeholder id, a space for string keys and 0 for
        /// numeric ones, so the table parameter is never empty even when no record holds a value.
        /// Fields missing from the form are skipped.
        /// </summary>
        private Dictionary<string, HashSet<object>> CollectFieldsSIds(Context ctx, AllocateCheckParameter para, string[] checkFields)
        {
            Dictionary<string, HashSet<object>> fieldKeySIdDic = new Dictionary<string, HashSet<object>>();
            DynamicObject[] sourceDObjs = ObtainSourceDObjs(ctx, para, checkFields);

            foreach (var key in checkFields)
            {
                var field = para.CurBusinessInfo.GetField(key);
                if (field != null)
                {
                    HashSet<object> sIds;
                    if (!fieldKeySIdDic.TryGetValue(key, out sIds))
                    {
                        // A key listed twice reuses its set, so the source records are scanned
                        // again and the set drops the duplicate ids.
                        sIds = new HashSet<object>();
                        var lookUpObj = (field as ILookUpField).LookUpObject;
                        if (lookUpObj.PkFieldType == EnumPkFieldType.String)
                        {
                            sIds.Add(" ");
                        }
                        else
                        {
                            sIds.Add(0);
                        }
                        fieldKeySIdDic.Add(key, sIds);
                    }
                    // Every loaded source record adds the ids it holds in this field.
                    foreach (var addr in sourceDObjs)
                    {
                        CollectSingleFieldSIds(addr, field, sIds);
                    }
                }
            }
            return fieldKeySIdDic;
        }
        /// <summary>
        /// Finds the rows that hold the field by where its entity sits in the record: in sub-entry
        /// rows under each parent entry row, in entry or sub-head rows, or on the record itself.
        /// </summary>
        private void CollectSingleFieldSIds(DynamicObject sourceDObj, Field field, HashSet<object> sourceIds)
        {
            // Sub-entry rows are reached through their parent entry collection, because they are
            // stored inside each parent row and not on the record itself.
            if (field.Entity is SubEntryEntity)
            {
                EntryEntity parentEntity = (field.Entity as SubEntryEntity).ParentEntity;
                //行单据体(子单据体的父单据体)
                DynamicObjectCollection roWNORMCollection = sourceDObj[parentEntity.DynamicProperty] as DynamicObjectCollection;
                foreach (DynamicObject sourceRowProSheetDynamicObject in roWNORMCollection)
                {
                    DynamicObjectCollection relationCollection = sourceRowProSheetDynamicObject[field.Entity.DynamicProperty] as DynamicObjectCollection;
                    foreach (DynamicObject destDynamicObject in relationCollection)
                    {
                        CollectSId(destDynamicObject, field, sourceIds);
                    }
                }
            }
            else if (field.Entity is EntryEntity || field.Entity is SubHeadEntity)
            {
                // Every row of the entry collection is read; a row with no value adds nothing.
                DynamicObjectCollection entryCollection = field.Entity.DynamicProperty.GetValue<DynamicObjectCollection>(sourceDObj);
                foreach (DynamicObject entryDynamicObject in entryCollection)
                {
                    CollectSId(entryDynamicObject, field, sourceIds);
                }
            }
            else
            {
                // A header field has one value per record, read straight from the record.
                CollectSId(sourceDObj, field, sourceIds);
            }
        }

        /// <summary>
        /// Adds a base-data id to the set only when the lookup's strategy type passes
        /// CheckOrgSeprStrategyType, so base data of other strategy types is never checked.
        /// </summary>
        private void CollectSId(DynamicObject sourceDObj, Field field, HashSet<object> sourceIds)
        {
            var lookUpObj = (field as ILookUpField).LookUpObject;
            if (!BaseDataField.CheckOrgSeprStrategyType(lookUpObj.StrategyType))
            {
                return;
            }
            // Rows with no linked base data, or with a null Id, add nothing.
            DynamicObject baseData = field.DynamicProperty.GetValue(sourceDObj) as DynamicObject;
            if (baseData == null || baseData["Id"] == null)
                return;
            // The id is converted to the lookup's key type so that equal ids from different rows
            // fall into one set entry. Key types other than String, Long and Int are ignored.
            switch (lookUpObj.PkFieldType)
            {
                case EnumPkFieldType.String: sourceIds.Add(baseData["Id"] as string); break;
                case EnumPkFieldType.Long: sourceIds.Add(Convert.ToInt64(baseData["Id"])); break;
                case EnumPkFieldType.Int: sourceIds.Add(Convert.ToInt32(baseData["Id"])); break;
                default:
                    {
                        return;
                    }
            }


        }

        /// <summary>
        /// Loads only the source records' data for the check fields, by building the object type
        /// from a sub business info limited to those keys.
        /// </summary>
        private DynamicObject[] ObtainSourceDObjs(Context ctx, AllocateCheckParameter para, string[] checkFields)
        {
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            DynamicObjectType dynamicObjectType = para.CurBusinessInfo.GetSubBusinessInfo(checkFields.ToList()).GetDynamicObjectType();
            DynamicObject[] sourceDObjs = dataReader.Load(para.SourceIds.ToArray(), dynamicObjectType,true);
            return sourceDObjs;
        }

        /// <summary>
        /// Splits CheckFields on commas without trimming. For "F1,F2" the keys are F1 and F2, while
        /// " F2" would keep its space and then not be found on the form.
        /// </summary>
        private string[] GetCheckFields(AllocateCheckParameter para)
        {
            string[] fields = null;
            var strCheckField = para.CheckFields;

            // Blank or whitespace-only input gives null, which both check methods treat as having
            // nothing to check.
            fields = string.IsNullOrWhiteSpace(strCheckField) ? null : strCheckField.Split(',');

            return fields;
        }

        #region 分配操作

        /// <summary>
        /// Routes a cancel request to CancelAllocate; otherwise it refuses an allocation to the
        /// creating organization and then allocates the loaded records to the destination
        /// organization under the shared lock.
        /// </summary>
        public IOperationResult Allocate(Context ctx, AllocateParameter allocateParameter)
        {
            // Cancelling skips the same-organization check and the inherit-path checks below.
            if (allocateParameter.AllocateType == Kingdee.BOS.Core.Enums.BOSEnums.Enu_AllocateType.CancelAllocate)
            {
                return CancelAllocate(ctx, allocateParameter);
            }

            IOperationResult result;

            //分配组织与创建组织相同时，不允许分配
            if (allocateParameter.CreateOrgId == allocateParameter.DestOrgId)
            {
                // The refusal is shown to the user at tip level, and nothing is loaded or locked.
                result = new OperationResult();
                result.IsSuccess = false;
                result.IsShowMessage = true;
                result.ValidationErrors.Add(new ValidationErrorInfo("", "", 0, 0, "0",
                    ResManager.LoadKDString("分配组织与创建组织相同，不能进行分配！", "002002030033575", SubSystemType.BOS),
                    ResManager.LoadKDString("分配组织与创建组织相同，不能进行分配！", "002002030033575", SubSystemType.BOS),ErrorLevel.Tip));
                return result;
            }

            MetadataXmlReader metaDataReader = new MetadataXmlReader(ctx);

            BusinessInfo businessInfo = allocateParameter.BusinessInfo;
            Form formObj = businessInfo.GetForm();
            FormOperation operation = formObj.GetOperation(allocateParameter.OperationNumber);

            if (operation == null)
            {
                throw new ApplicationException(ResManager.LoadKDString("表单未定义操作中未指定操作代码，不能进行分配。", "002002030007969", SubSystemType.BOS));
            }
            // The inherit path is matched with a comma on each side of the model name, so
            // ",A,BOS_OrgControlBDModel," gives OrgType. When both names occur, the org model wins
            // because it is tested first.
            var inheritType = InheritType.NoneType;
            if (allocateParameter.InheritPath.IndexOf(string.Format(",{0},", "BOS_OrgControlBDModel")) != -1)
            {
                inheritType = InheritType.OrgType;
            }
            else if (allocateParameter.InheritPath.IndexOf(string.Format(",{0},", "HR_BaseDataModel")) != -1)
            {
                inheritType = InheritType.HRType;
            }
            // The inherit type is fixed at construction and cannot be changed afterwards, so it
            // must be decided before this line.
            Allocate calAllocate = new Allocate(ctx, inheritType, allocateParameter);
            calAllocate.AllocateTableName = GetAllocateTableName(businessInfo);

            calAllocate.Initialize(businessInfo, operation.Operation, null);

            FormMetadata metaData = (FormMetadata)metaDataReader.Load("ORG_Organizations");
            DynamicObjectType orgOrgStructureDyType = metaData.BusinessInfo.GetDynamicObjectType();

            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            DynamicObjectType dynamicObjectType = businessInfo.GetDynamicObjectType();

            // The destination organization is loaded through the cache; if it is not found, OrgObj
            // is left as the helper set it.
            var destOrgObjs = dataReader.LoadWithCache(new object[] { allocateParameter.DestOrgId }, orgOrgStructureDyType, false);
            if (destOrgObjs.Length > 0)
            {
                calAllocate.OrgObj = destOrgObjs[0];
            }
            // The helper picks from the loaded records the ones it will allocate, and only those
            // reach Excute.
            var dynamicObjs = dataReader.Load(allocateParameter.PkId.ToArray(), dynamicObjectType, true);
            List<DynamicObject> ofbs = calAllocate.GetAllocatedOfbs(dynamicObjs);

            #region 重复分配校验

            // Key layout: database id, form id, creating organization and destination
            // organization, joined with underscores. For example, "db1_BD_X_100_200" locks
            // together all allocations of that form from org 100 to org 200 in that database.
            string lockKey = string.Format("{0}_{1}_{2}_{3}", ctx.DBId, formObj.Id, allocateParameter.CreateOrgId, allocateParameter.DestOrgId);
            object lockObj;
            if (!_lockObjDic.TryGetValue(lockKey, out lockObj))
            {
                lock (dicObj)
                {
                    if (!_lockObjDic.TryGetValue(lockKey, out lockObj))
                    {
                        lockObj = new object();
                        _lockObjDic.TryAdd(lockKey, lockObj);
                    }
                }
            }

            // CreateMasterIdField runs before the lock is taken, so it runs at the same time as
            // other requests with the same key.
            calAllocate.CreateMasterIdField(allocateParameter.BusinessInfo, ctx);
            // Requests with different keys still run in parallel; only the same form and
            // organization pair is serialized.
            lock (lockObj)
            {
                result = calAllocate.Excute(ofbs.ToArray());
            }

            #endregion

            #region 日志记录
            // Logged after the lock is released, with the same call that CancelAllocate uses.
            AllocateLogger.LogResult(result, ctx, allocateParameter, "0");
            #endregion

            return result;
        }

        /// <summary>
        /// 获取分配过程需要保存数据的表名
        /// </summary>
        /// <param name="bussinessInfo"></param>
        /// <returns></returns>
        private string GetAllocateTableName(BusinessInfo bussinessInfo)
        {
			// The same table name is returned whatever business info is passed.
			return "T_ORG_BASEDATAALLOCATEENTRY";
        }
        #endregion
    }
}
