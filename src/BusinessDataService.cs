/*
 * Serves business-data operations behind IBusinessDataService, and the cache-update notices of
 * INoticeMcToUpdateCache. Most public methods are thin wrappers: each call builds a fresh
 * BusinessDataWriter, BusinessDataReader or BillCodeRuleService from the passed Context and
 * delegates to it. The rest talk to the database directly through DBUtils. Issue and CancelIssue
 * stage record and organization pairs in a session table, flag pairs that already exist, change
 * the _Issue table, then read the staged rows back. Other groups of methods maintain custom
 * filter-symbol groups, rebuild group full-path columns, build attachment WHERE fragments and
 * decide view or edit status from permissions. The only fields are two static configuration flags.
 * Lookup results are kept in CacheUtil caches and cleared through CacheUtil and cache managers.
 */
namespace Kingdee.BOS.App.Core {
    using Kingdee.BOS;
    using Kingdee.BOS.App.Core.BillCodeRule;
    using Kingdee.BOS.App.Core.PlugInProxy;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.BusinessEntity.BillGlobalParam;
    using Kingdee.BOS.BusinessEntity.BillType;
    using Kingdee.BOS.Cache;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.Core.Attachment;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.EntityElement;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Core.Metadata.FormElement;
    using Kingdee.BOS.Core.Metadata.SystemElement;
    using Kingdee.BOS.Core.Objects.BillCodeRule;
    using Kingdee.BOS.Core.Objects.Group;
    using Kingdee.BOS.Core.Permission;
    using Kingdee.BOS.Core.Permission.Objects;
    using Kingdee.BOS.JSON;
    using Kingdee.BOS.KDThread;
    using Kingdee.BOS.Log;
    using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using Kingdee.BOS.Util;
    using Kingdee.BOS.App.Core.Utils;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using System.Transactions;
    using System.Web;

    /// <summary>
    /// Keeps no per-call state in instance fields; every method takes what it needs from its
    /// arguments, so one instance can be reused across calls.
    /// </summary>
    public class BusinessDataService : IBusinessDataService, INoticeMcToUpdateCache {
        /// <summary>
        /// Read once, when the type is initialized in the application domain. When true,
        /// NoticeMcToUpdateCache returns without sending anything, so a management site does not
        /// notify itself.
        /// </summary>
        private static bool _IsManagementSite = KDConfiguration.Current.IsManagementSite;
        /// <summary>
        /// Read once at type initialization, like the flag above. When false, NoticeMcToUpdateCache
        /// drops every notice; NoticeMcToUpdateCacheNoValidate ignores this flag.
        /// </summary>
        private static bool _IsNoticeUpdateCache = KDConfiguration.Current.IsNoticeUpdateCache;

        /// <summary>
        /// Issues each record in PKIDS to each organization in DESTORGIDS and returns one row per
        /// pair. FStatus 1 marks a newly issued pair and 0 marks a pair that was already issued.
        /// Pairs where the record's own organization column (named by AuthorityOrgIdName) equals
        /// the target are left out. Example: records A (org 1) and B (org 2), targets 1, 2 and 3
        /// give four rows: A-2, A-3, B-1, B-3.
        /// </summary>
        public DataTable Issue(Context ctx, JSONObject json) {
            DataTable dt = new DataTable();
            StringBuilder strSQL = new StringBuilder();
            StringBuilder strSQL_1 = new StringBuilder();
            BusinessInfo info = (BusinessInfo) json.Get("BUSINESSINFO");
            List<string> destOrgIds = (List<string>) json.Get("DESTORGIDS");
            Form form = info.GetForm();
            object[] pkids = (object[]) json.Get("PKIDS");
            // The first entity is treated as the head table. Its name is reused with the suffixes
            // _L (language rows) and _Issue (issue records), so those tables must exist under
            // exactly these names.
            string tabName = info.Entrys[0].TableName;
            string authorityOrgIdName = (string) json.Get("AuthorityOrgIdName");
            // Turns the key array into the text of a SQL IN list; string keys are quoted and
            // numeric keys converted, as GetPKIDString shows.
            string strPkIDs = GetPKIDString(pkids, form.PkFieldType);
            ListStrObject listStrOrg = new ListStrObject(destOrgIds);
            // Uses TransactionScopeOption.Required, so the method joins any ambient transaction.
            // Complete is reached only after every statement succeeds; an exception before it
            // leaves the _Issue insert uncommitted.
            using (KDTransactionScope part = new KDTransactionScope(TransactionScopeOption.Required)) {
                // Set when the name column has to come from the _L table; it decides whether the
                // language left join is added below.
                bool isNeedJoinLang = false;
                string strSessionTableResult;
                using (SessionScope scope = new SessionScope()) {
                    // Column layout of the staging table; the INSERT ... SELECT below must yield
                    // its eight columns in this order.
                    string strSession = "( FOrgNumber nvarchar(30),FOrgID int ,FID int ,FNumber nvarchar(30),FName nvarchar(80),FBillNo nvarchar(30),FStatus char(1) ,FOrgName nvarchar(80))";
                    // The name returned here is the actual session table name, and every later
                    // statement refers to it rather than to the template name.
                    strSessionTableResult = DBUtils.CreateSessionTemplateTable(ctx, "TM_BAS_ISSUE", strSession);
                    strSQL = new StringBuilder();
                    strSQL.AppendLine(string.Format("Insert into {0} (FOrgNumber,FOrgID ,FID ,FNumber,FName,FBillNo ,FStatus,FOrgName ) ", strSessionTableResult));
                    strSQL.AppendLine("SELECT t2.FNumber FOrgNumber,t2.FOrgID,t1." + form.PkFieldName + " as FID,");
                    // Forms without a number field get a one-space literal, so the SELECT keeps a
                    // fixed column list; the bill number and name columns below work the same way.
                    if (!string.IsNullOrWhiteSpace(form.NumberFieldKey)) {
                        strSQL.AppendLine("t1." + form.NumberFieldKey + " as FNumber, ");
                    }
                    else {
                        strSQL.AppendLine("' ' as FNumber,");
                    }
                    if (!string.IsNullOrWhiteSpace(form.NameFieldKey)) {
                        Field nameField = info.GetField(form.NameFieldKey);
                        // Multi-language names live in the _L table, so they are read through the
                        // t1_L alias and the language join is switched on.
                        if (nameField is MultiLangTextField) {
                            isNeedJoinLang = true;
                            strSQL.AppendLine("t1_L." + form.NameFieldKey + " as FName, ");
                        }
                        else {
                            strSQL.AppendLine("t1." + form.NameFieldKey + " as FName, ");
                        }
                    }
                    else {
                        // With no name field key on the form, the name is taken from the entity
                        // field found by GetBillNameKey. It is always read from t1_L, so that
                        // column is assumed to live in the language table.
                        string name = this.GetBillNameKey(info.GetEntity(0));
                        if (!string.IsNullOrWhiteSpace(name)) {
                            isNeedJoinLang = true;
                            strSQL.AppendLine("t1_L." + name + " as FName, ");
                        }
                        else {
                            strSQL.AppendLine("' ' as FName,");
                        }
                    }
                    // GetBillNoKey returns an empty string when no field matches, which selects
                    // the blank literal.
                    string no = this.GetBillNoKey(info.GetEntity(0));
                    if (!string.IsNullOrWhiteSpace(no)) {
                        strSQL.AppendLine("t1." + no + " as FBillNo, ");
                    }
                    else {
                        strSQL.AppendLine("' ' as FBillNo,");
                    }
                    // Every staged pair starts as FStatus 1 (to issue); the UPDATE below lowers
                    // pairs that already exist to 0.
                    strSQL.AppendLine("1 FStatus,t3.fname as FOrgName ");
                    strSQL.AppendLine("FROM " + tabName + " t1");
                    if (isNeedJoinLang) {
                        // A left join, so a record with no language row for the user's locale is
                        // still staged, with a NULL name.
                        strSQL.AppendLine("left join " + tabName + "_L t1_L on t1." + form.PkFieldName + "=t1_L." + form.PkFieldName + " and t1_L.flocaleid=" + ctx.UserLocale.LCID);
                    }
                    // Joining organizations on an IN list instead of a key forms the cross product
                    // of every selected record with every target organization.
                    strSQL.AppendLine("join t_org_organizations t2 on t2. forgid in (" + listStrOrg.ListSetting + ")");
                    strSQL.AppendLine("left join t_org_organizations_L t3 on t2. forgid=t3.forgid and t3.flocaleid=" + ctx.UserLocale.LCID);
                    strSQL.AppendLine("WHERE t1." + form.PkFieldName + " in (" + strPkIDs + ") ");
                    // Drops the pair where the target organization is the record's own authority
                    // organization, so a record is never issued to itself.
                    strSQL.AppendLine("and t1." + authorityOrgIdName + " <>  t2.FOrgId; ");
                    DBUtils.Execute(ctx, strSQL.ToString());
                    strSQL.Clear();
                    // Second step: any pair already present in _Issue is flagged 0, so issuing the
                    // same records again adds no duplicate rows.
                    strSQL.AppendLine("UPDATE " + strSessionTableResult + " SET FStatus=0");
                    strSQL.AppendLine("WHERE EXISTS (SELECT 1 FROM " + tabName + "_Issue t2");
                    strSQL.AppendLine("where   " + strSessionTableResult + ".FID = t2." + form.PkFieldName + " and " + strSessionTableResult + ".FOrgID=t2.FIssueOrgID )");
                    DBUtils.Execute(ctx, strSQL.ToString());
                    strSQL.Clear();
                    // Third step: only pairs still flagged 1 are written, each with a new GUID
                    // key, the current user id and the database server's current time.
                    strSQL.AppendLine("INSERT INTO " + tabName + "_Issue (FIssuePKID," + form.PkFieldName + ",FIssueOrgID,FIssueMan,FIssueDate) ");
                    strSQL.AppendLine("SELECT NewID(),FID,FOrgID," + ctx.UserId.ToString() + ",getdate() FROM " + strSessionTableResult + " WHERE FStatus = 1;");
                    DBUtils.Execute(ctx, strSQL.ToString());
                    // All staged rows are returned, including the 0 rows, so the caller can report
                    // which pairs were skipped.
                    strSQL_1.AppendLine("SELECT FOrgID,FID,FStatus,FNumber,FName,FBillNO,FOrgName,FOrgNumber FROM " + strSessionTableResult);
                    dt = DBUtils.ExecuteDataSet(ctx, strSQL_1.ToString()).Tables[0];
                    // The session table is dropped inside the scope, after its rows have been
                    // copied into dt.
                    DBUtils.DropSessionTemplateTable(ctx, strSessionTableResult);
                }
                part.Complete();
            }
            return dt;
        }

        /// <summary>
        /// Scans every field of the entity and keeps the name of the last one whose ElementType is
        /// 12. Returns an empty string when none matches.
        /// </summary>
        private string GetBillNoKey(Entity entity) {
            string result = "";
            foreach (Field f in entity.Fields) {
                if (f.ElementType == 12) {
                    result = f.FieldName;
                }
            }
            return result;
        }

        /// <summary>
        /// Same scan as GetBillNoKey, but for ElementType 36; the last matching field wins, and an
        /// empty string means none was found.
        /// </summary>
        private string GetBillNameKey(Entity entity) {
            string result = "";
            foreach (Field f in entity.Fields) {
                if (f.ElementType == 36) {
                    result = f.FieldName;
                }
            }
            return result;
        }

        /// <summary>
        /// Reverses Issue for the same records and organizations. Staging and flagging match Issue,
        /// but afterwards the existing pairs (flag 0) are deleted from _Issue. In the returned
        /// table FStatus 0 therefore means the issue was removed, and 1 means there was no issue
        /// record to remove.
        /// </summary>
        public DataTable CancelIssue(Context ctx, JSONObject json) {
            DataTable dt = new DataTable();
            StringBuilder strSQL = new StringBuilder();
            StringBuilder strSQL_1 = new StringBuilder();
            BusinessInfo info = (BusinessInfo) json.Get("BUSINESSINFO");
            List<string> destOrgIds = (List<string>) json.Get("DESTORGIDS");
            string authorityOrgIdName = (string) json.Get("AuthorityOrgIdName");
            Form form = info.GetForm();
            object[] pkids = (object[]) json.Get("PKIDS");
            string tabName = info.Entrys[0].TableName;
            string strPkIDs = GetPKIDString(pkids, form.PkFieldType);
            ListStrObject listStrOrg = new ListStrObject(destOrgIds);
            // Required scope as in Issue: the delete commits only if Complete is reached.
            using (KDTransactionScope part = new KDTransactionScope(TransactionScopeOption.Required)) {
                bool isNeedJoinLang = false;
                string strSessionTableResult;
                using (SessionScope scope = new SessionScope()) {
                    string strSession = "( FOrgNumber nvarchar(30),FOrgID int ,FID int ,FNumber nvarchar(30),FName nvarchar(80),FBillNo nvarchar(30),FStatus char(1) ,FOrgName nvarchar(80))";
                    strSessionTableResult = DBUtils.CreateSessionTemplateTable(ctx, "TM_BAS_ISSUE", strSession);
                    // The staging query is the same as in Issue; the same record and organization
                    // pairs are produced and the record's own organization is excluded.
                    strSQL.AppendLine(string.Format("Insert into {0} (FOrgNumber,FOrgID ,FID ,FNumber,FName,FBillNo ,FStatus,FOrgName ) ", strSessionTableResult));
                    strSQL.AppendLine("SELECT t2.FNumber FOrgNumber,t2.FOrgID,t1." + form.PkFieldName + " as FID,");
                    if (!string.IsNullOrWhiteSpace(form.NumberFieldKey)) {
                        strSQL.AppendLine("t1." + form.NumberFieldKey + " as FNumber, ");
                    }
                    else {
                        strSQL.AppendLine("' ' as FNumber,");
                    }
                    if (!string.IsNullOrWhiteSpace(form.NameFieldKey)) {
                        Field nameField = info.GetField(form.NameFieldKey);
                        if (nameField is MultiLangTextField) {
                            isNeedJoinLang = true;
                            strSQL.AppendLine("t1_L." + form.NameFieldKey + " as FName, ");
                        }
                        else {
                            strSQL.AppendLine("t1." + form.NameFieldKey + " as FName, ");
                        }
                    }
                    else {
                        string name = this.GetBillNameKey(info.GetEntity(0));
                        if (!string.IsNullOrWhiteSpace(name)) {
                            isNeedJoinLang = true;
                            strSQL.AppendLine("t1_L." + name + " as FName, ");
                        }
                        else {
                            strSQL.AppendLine("' ' as FName,");
                        }
                    }
                    string no = this.GetBillNoKey(info.GetEntity(0));
                    if (!string.IsNullOrWhiteSpace(no)) {
                        strSQL.AppendLine("t1." + no + " as FBillNo, ");
                    }
                    else {
                        strSQL.AppendLine("' ' as FBillNo,");
                    }
                    strSQL.AppendLine("1 FStatus,t3.fname as FOrgName ");
                    strSQL.AppendLine("FROM " + tabName + " t1");
                    if (isNeedJoinLang) {
                        strSQL.AppendLine("left join " + tabName + "_L t1_L on t1." + form.PkFieldName + "=t1_L." + form.PkFieldName + " and t1_L.flocaleid=" + ctx.UserLocale.LCID);
                    }
                    strSQL.AppendLine("join t_org_organizations t2 on t2. forgid in (" + listStrOrg.ListSetting + ")");
                    strSQL.AppendLine("left join t_org_organizations_L t3 on t2. forgid=t3.forgid and t3.flocaleid=" + ctx.UserLocale.LCID);
                    strSQL.AppendLine("WHERE t1." + form.PkFieldName + " in (" + strPkIDs + ") ");
                    strSQL.AppendLine("and t1." + authorityOrgIdName + " <> t2.FOrgId ");
                    DBUtils.Execute(ctx, strSQL.ToString());
                    strSQL.Clear();
                    // Pairs that exist in _Issue are flagged 0; these are exactly the rows the
                    // DELETE below removes.
                    strSQL.AppendLine("UPDATE " + strSessionTableResult + " SET FStatus=0");
                    strSQL.AppendLine("WHERE EXISTS (SELECT 1 FROM  " + tabName + "_Issue t2");
                    strSQL.AppendLine("WHERE   " + strSessionTableResult + ".FID = t2." + form.PkFieldName + " and " + strSessionTableResult + ".FOrgID=t2.FIssueOrgID ) ");
                    DBUtils.Execute(ctx, strSQL.ToString());
                    strSQL.Clear();
                    // Correlated delete: an _Issue row goes only when a staged row with the same
                    // record id and organization carries flag 0.
                    strSQL.AppendLine("DELETE " + tabName + "_Issue ");
                    strSQL.AppendLine("WHERE EXISTS (SELECT 1 FROM  " + strSessionTableResult + " t2 ");
                    strSQL.AppendLine("WHERE  t2.FID = " + tabName + "_Issue." + form.PkFieldName + " and t2.FOrgID=" + tabName + "_Issue.FIssueOrgID");
                    strSQL.AppendLine("AND t2.FStatus=0  )");
                    DBUtils.Execute(ctx, strSQL.ToString());
                    // Returns every staged pair so the caller sees both removed (0) and not-found
                    // (1) pairs.
                    strSQL_1.AppendLine("SELECT FOrgID,FID,FStatus,FNumber,FName,FBillNO,FOrgName,FOrgNumber FROM " + strSessionTableResult);
                    dt = DBUtils.ExecuteDataSet(ctx, strSQL_1.ToString()).Tables[0];
                    DBUtils.DropSessionTemplateTable(ctx, strSessionTableResult);
                }
                part.Complete();
            }
            return dt;
        }

        /// <summary>
        /// Builds the text of a SQL IN list from primary key values. String keys are quoted and
        /// embedded quotes doubled: ["A'1","B"] gives 'A''1','B'. Other key types go through
        /// Convert.ToInt64: [5,"7"] gives 5,7. A value that cannot be converted throws, and a null
        /// array throws from the LINQ Select.
        /// </summary>
        private static string GetPKIDString(object[] pkIds, EnumPkFieldType pkFieldType) {
            if (pkFieldType == EnumPkFieldType.String) {
                return string.Join(",", pkIds.Select(id => "'" + EscapeSql(id) + "'"));
            }
            return string.Join(",", pkIds.Select(id => Convert.ToInt64(id).ToString()));
        }

        /// <summary>
        /// Creates or updates an assistant-data type head, then creates or updates each detail
        /// entry in FValue. Each object is saved on its own, so a failure part way leaves earlier
        /// saves in place unless the caller holds a transaction. A missing or null
        /// FAssistDataTypeId gets a new sequential GUID, so repeated calls without an id create new
        /// heads.
        /// </summary>
        public void AddAssistData(Context ctx, JSONObject json) {
            object fid = null;
            ((Dictionary<string, object>) json).TryGetValue("FAssistDataTypeId", out fid);
            if (fid == null) {
                fid = SequentialGuid.NewGuid().ToString();
            }
            MetadataXmlReader xmlReader = new MetadataXmlReader(ctx);
            FormMetadata meta = (FormMetadata) xmlReader.Load("BOS_ASSISTANTDATA", true, true, false, 0, false);
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            DynamicObjectType objType = meta.BusinessInfo.GetDynamicObjectType();
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            // LoadSingle returning null means no head has this id yet, so a new object is built
            // with the id as its key.
            DynamicObject assistData = dataReader.LoadSingle(fid, meta.BusinessInfo, null, false);
            DynamicObject head = null;
            if (assistData == null) {
                head = new DynamicObject(objType);
                head["Id"] = fid.ToString();
            }
            else {
                head = assistData;
            }
            // Number, name, description and subsystem are overwritten on both new and existing
            // heads.
            head["Number"] = json.GetString("FNumber");
            head["Name"] = (LocaleValue) json.Get("FName");
            head["Description"] = (LocaleValue) json.Get("FDescription");
            head["SubSystemId_Id"] = json.GetString("FSubSystemId");
            SequenceReader seqReader = new SequenceReader(ctx);
            // Called before Save so the head has its primary key set by SequenceReader.
            seqReader.AutoSetPrimaryKey(new DynamicObject[] { head }, head.DynamicObjectType);
            dataWriter.Save(new DynamicObject[] { head }, null);
            JSONArray entrys = (JSONArray) json.Get("FValue");
            foreach (JSONObject entry in entrys) {
                FormMetadata entryMeta = (FormMetadata) xmlReader.Load("BOS_ASSISTANTDATA_DETAIL", true, true, false, 0, false);
                DynamicObjectType entryObjType = entryMeta.BusinessInfo.GetDynamicObjectType();
                // The entry id serves both as the detail's own key and as its master id when a new
                // detail is created.
                string entryId = entry.GetString("FAssistEntryID");
                DynamicObject assistDataDetail = dataReader.LoadSingle(entryId, entryMeta.BusinessInfo, null, false);
                DynamicObject detail;
                if (assistDataDetail == null) {
                    detail = new DynamicObject(entryObjType);
                    detail["Id"] = entryId.ToString();
                    detail[FormConst.MASTER_ID] = entryId.ToString();
                }
                else {
                    detail = assistDataDetail;
                }
                // Links the detail to its head. The creator and create date below are overwritten
                // even when the detail already existed.
                detail["FId_Id"] = fid.ToString();
                detail["Number"] = entry.GetString("FNumber");
                detail["DataValue"] = (LocaleValue) entry.Get("FName");
                detail["Description"] = (LocaleValue) entry.Get("FDescription");
                detail["ForbidStatus"] = entry.GetString("FForbidStatus");
                // FOrgId is written to both the create and the use organization.
                detail["CreateOrgId_Id"] = entry.GetLong("FOrgId");
                detail["UseOrgId_Id"] = entry.GetLong("FOrgId");
                detail["CreatorId_Id"] = ctx.UserId;
                detail["CreateDate"] = DateTime.Now;
                seqReader = new SequenceReader(ctx);
                seqReader.AutoSetPrimaryKey(new DynamicObject[] { detail }, detail.DynamicObjectType);
                dataWriter.Save(new DynamicObject[] { detail }, null);
            }
        }

        /// <summary>
        /// Goes through every entity of the form that has a table name and an int or long primary
        /// key, and makes sure a sequence exists for it. The second argument is true for int keys
        /// and false for long keys.
        /// </summary>
        private static void VerifyAndCreateSequenceByAllTable(BusinessInfo info, SequenceReader seqReader) {
            foreach (Entity entity in info.Entrys) {
                if (!string.IsNullOrEmpty(entity.TableName)) {
                    if ((entity.PkFieldType == typeof(int)) || (entity.PkFieldType == typeof(long))) {
                        seqReader.VerifyAndCreateSequence(entity.TableName, entity.PkFieldType == typeof(int));
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to BusinessDataWriter.SetState, which sets fieldName to fieldValue on the rows
        /// of tableName whose pkFieldName value is in pkFieldValues.
        /// </summary>
        public void SetState(Context ctx, string tableName, string fieldName, string fieldValue, string pkFieldName, object[] pkFieldValues) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.SetState(tableName, fieldName, fieldValue, pkFieldName, pkFieldValues);
        }

        /// <summary>
        /// The BillCodeRuleService is built per call, so rule settings are read for each request.
        /// </summary>
        public List<string> BatchGetBillNo(Context ctx, BusinessInfo info, DynamicObject[] dataEntities) {
            BillCodeRuleService billNoService = new BillCodeRuleService(ctx, info);
            return billNoService.BatchGetBillNo(dataEntities);
        }

        /// <summary>
        /// Queues RecoverBillNo on a background worker and returns at once. Exceptions inside the
        /// task are logged under "BOS" and not rethrown. The completion callback runs only on
        /// success and only for the Save operation. It clears the bill number property on each
        /// object in objList, so the caller's objects are changed after this method has returned.
        /// </summary>
        public void AsyncComputeRepairNo(Context ctx, BusinessInfo info, List<DynamicObject> objList, long operationId) {
            BillCodeRuleService billNoService = new BillCodeRuleService(ctx, info);
            MainWorker.QuequeTask(ctx, delegate {
                try {
                    billNoService.RecoverBillNo(objList);
                }
                catch (Exception ex) {
                    StringBuilder errorString = new StringBuilder();
                    MainWorker.BuildExcptionMessageWithStack(ex, errorString);
                    Kingdee.BOS.Log.Logger.Error("BOS", errorString.ToString(), ex);
                }
            }, delegate (AsynResult result) {
                if (result.Success && (operationId == FormOperation.Operation_Save)) {
                    Field billNoField = info.GetBillNoField();
                    // Skips the clearing when the form has no bill number field or the field has
                    // no property name.
                    if ((billNoField != null) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(billNoField.PropertyName)) {
                        foreach (DynamicObject dataEntity in objList) {
                            // Only objects whose type has the property are cleared; others in the
                            // list are left as they are.
                            if (dataEntity.DynamicObjectType.Properties.Contains(billNoField.PropertyName)) {
                                dataEntity[billNoField.PropertyName] = string.Empty;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Bill number overloads below create a BillCodeRuleService bound to info and also set its
        /// Businessinfo property before delegating.
        /// </summary>
        public List<BillNoInfo> GetBillNo(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, Dictionary<string, object> options = null, string specifiedCodeRule = "") {
            BillCodeRuleService billNoService = new BillCodeRuleService(ctx, info) {
                Businessinfo = info
            };
            return billNoService.GetBillNo(dataEntities, options, specifiedCodeRule);
        }

        public List<BillNoInfo> GetBillNoByField(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, bool isUpdateMaxNum, string specifiedCodeRule, Field specifiedField, List<string> lstOriBillNo) {
            BillCodeRuleService billNoService = new BillCodeRuleService(ctx, info) {
                Businessinfo = info
            };
            return billNoService.GetBillNoByField(dataEntities, isUpdateMaxNum, specifiedCodeRule, specifiedField, lstOriBillNo);
        }

        public List<BillNoInfo> GetBillNo(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, bool isUpdateMaxNum, string specifiedCodeRule = "") {
            BillCodeRuleService billNoService = new BillCodeRuleService(ctx, info) {
                Businessinfo = info
            };
            return billNoService.GetBillNo(dataEntities, isUpdateMaxNum, specifiedCodeRule);
        }

        /// <summary>
        /// Loads the form metadata by id through MetadataXmlReader and then forwards to the
        /// BusinessInfo overload with the same options and rule.
        /// </summary>
        public List<BillNoInfo> GetBillNo(Context ctx, string formid, DynamicObject[] dataEntities, Dictionary<string, object> options = null, string specifiedCodeRule = "") {
            MetadataXmlReader xmlReader = new MetadataXmlReader(ctx);
            BusinessInfo info = ((FormMetadata) xmlReader.Load(formid, true, true, false, 0, false)).BusinessInfo;
            return this.GetBillNo(ctx, info, dataEntities, options, specifiedCodeRule);
        }

        /// <summary>
        /// This overload builds the service without a BusinessInfo; the form is identified only by
        /// formId.
        /// </summary>
        public List<string> GetListBillNO(Context ctx, string formId, int listCount, string sRuleID = "", object oBillTypeValue = null) {
            BillCodeRuleService billsvc = new BillCodeRuleService(ctx);
            return billsvc.GetListBillNO(formId, listCount, sRuleID, oBillTypeValue);
        }

        public List<string> GetListBillNO(Context ctx, BusinessInfo info, string formId, int count, string billCodeRuleId, string billTypeId) {
            BillCodeRuleService service = new BillCodeRuleService(ctx, info);
            return service.GetListBillNO(formId, count, billCodeRuleId, billTypeId);
        }

        public string GetNextBillNoByRepair(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, string ruleID, List<string> lstOriBillNo) {
            BillCodeRuleService service = new BillCodeRuleService(ctx, info) {
                Businessinfo = info
            };
            return service.GetNextBillNoByRepair(dataEntities, ruleID, lstOriBillNo);
        }

        public string GetNextBillNoByRepair(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, string ruleID, List<string> lstOriBillNo, string billNoFieldName, string tableName) {
            BillCodeRuleService billNoSvc = new BillCodeRuleService(ctx, info) {
                Businessinfo = info
            };
            return billNoSvc.GetNextBillNoByRepair(dataEntities, ruleID, lstOriBillNo, billNoFieldName, tableName);
        }

        public void UpdateMaxSerialNO(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, string ruleID) {
            BillCodeRuleService service = new BillCodeRuleService(ctx, info) {
                Businessinfo = info
            };
            service.UpdateMaxSerialNo(dataEntities, ruleID);
        }

        public List<BillCodeMaxNo> GetUpdateMaxNoList(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, string ruleID) {
            BillCodeRuleService service = new BillCodeRuleService(ctx, info) {
                Businessinfo = info
            };
            return service.GetUpdateMaxNoList(dataEntities, ruleID);
        }

        public BillCodeMaxNo GetBillcodeUpdateMaxNo(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, string ruleId, int codeId, string codeByValue) {
            BillCodeRuleService service = new BillCodeRuleService(ctx, info) {
                Businessinfo = info
            };
            return service.GetBillcodeUpdateMaxNo(dataEntities, ruleId, codeId, codeByValue);
        }

        public List<string> GetCodeRuleFieldList(Context ctx, BusinessInfo info, string ruleId) {
            BillCodeRuleService service = new BillCodeRuleService(ctx, info);
            return service.GetCodeRuleFieldList(ruleId);
        }

        /// <summary>
        /// Marked obsolete; it still forwards to DeleteBillNoInCache on the rule service.
        /// </summary>
        [Obsolete]
        public void DeleteBillNoInCache(Context ctx, BusinessInfo info, DynamicObject[] dataEntities) {
            BillCodeRuleService service = new BillCodeRuleService(ctx, info) {
                Businessinfo = info
            };
            service.DeleteBillNoInCache(dataEntities);
        }

        public DynamicObject LoadBillTypePara(Context ctx, BusinessInfo businessInfo, string billTypeId, bool bRunTime = true) {
            BusinessDataReader datareader = new BusinessDataReader(ctx);
            return datareader.LoadBillTypePara(businessInfo, billTypeId, bRunTime);
        }

        /// <summary>
        /// Loads the form metadata through IMetaDataService before reading the bill type
        /// parameters, unlike the overload above, which takes a ready BusinessInfo.
        /// </summary>
        public DynamicObject LoadBillTypePara(Context ctx, string FormId, string billTypeId, bool bRunTime = true) {
            BusinessDataReader datareader = new BusinessDataReader(ctx);
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetaData = (FormMetadata) metaService.Load(ctx, FormId, true);
            BusinessInfo businessInfo = formMetaData.BusinessInfo;
            return datareader.LoadBillTypePara(businessInfo, billTypeId, bRunTime);
        }

        /// <summary>
        /// The writer's businessinfo is set so SaveBillTypePara saves against this form's metadata.
        /// </summary>
        public bool SaveBillTypePara(Context ctx, BusinessInfo businessInfo, string billTypeId, DynamicObject obj) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx) {
                businessinfo = businessInfo
            };
            return dataWriter.SaveBillTypePara(billTypeId, obj);
        }

        /// <summary>
        /// The metadata loaded is that of paraFormID, not formId; formId, fieldName and fieldvalue
        /// go to the reader as filter values.
        /// </summary>
        public List<SimpleBillType> GetBillTypeInfos(Context ctx, string formId, string fieldName, string fieldvalue, string paraFormID) {
            BusinessDataReader datareader = new BusinessDataReader(ctx);
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetaData = (FormMetadata) metaService.Load(ctx, paraFormID, true);
            BusinessInfo info = formMetaData.BusinessInfo;
            return datareader.GetBillTypeInfos(formId, fieldName, fieldvalue, info);
        }

        /// <summary>
        /// Returns the subsystem ids of object types with model type 100 or 400 that have an
        /// enabled (FSTATUS '1') console entry. Ids are not de-duplicated, so a subsystem shared by
        /// several objects appears several times.
        /// </summary>
        public string[] GetConsoleSubSysIds(Context ctx) {
            List<string> subSysIdList = new List<string>();
            string strSql = @"select fsubsysid from t_meta_objecttype 
                            where (FModelTypeID = 100 or FModelTypeID = 400) and FID in (select fobjectid from T_META_CONSOLEDETAIL where FSTATUS = '1')";
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, strSql)) {
                while (dr.Read()) {
                    string subsysId = dr["fsubsysid"].ToString();
                    subSysIdList.Add(subsysId);
                }
            }
            return subSysIdList.ToArray();
        }

        /// <summary>
        /// A new writer per call; option is passed through and may be null.
        /// </summary>
        public DynamicObject[] Save(Context ctx, DynamicObject[] dataEntities, OperateOption option = null) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            return dataWriter.Save(dataEntities, option);
        }

        public void Delete(Context ctx, object[] objID, DynamicObjectType dynamicObjectType) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.Delete(objID, dynamicObjectType);
        }

        /// <summary>
        /// Clears the data-entity cache entries of the given type and ids through
        /// BusinessDataWriter. It sends no notice to the management center, unlike the region/area
        /// overload below.
        /// </summary>
        public void ClearCache(Context ctx, DynamicObjectType dt, IEnumerable<object> oids) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.ClearCache(dt, oids);
        }

        /// <summary>
        /// Removes the keys from the local cache manager first, then asks the management center to
        /// do the same elsewhere; the notice is subject to the two static flags.
        /// </summary>
        public void ClearCache(string region, string area, List<string> removeKeys) {
            IKCacheManager usrCM = KCacheManagerFactory.Instance.GetCacheManager(region, area);
            usrCM.Remove(removeKeys);
            this.NoticeMcToUpdateCacheByKey(region, area, removeKeys);
        }

        /// <summary>
        /// Clears the whole region locally, then sends a by-region notice under the same flag
        /// rules.
        /// </summary>
        public void ClearRegion(string region, string area) {
            IKCacheManager usrCM = KCacheManagerFactory.Instance.GetCacheManager(region, area);
            usrCM.ClearRegion();
            this.NoticeMcToUpdateCacheByRegion(region, area);
        }

        public void NoticeMcToUpdateCacheByKey(string region, string area, List<string> removeKeys) {
            this.NoticeMcToUpdateCache(new UpdateCacheObject { ByKey = removeKeys, Area = area, Region = region, UpdateType = UpdateCacheType.ByKey });
        }

        public void NoticeMcToUpdateCacheByRegion(string region, string area) {
            this.NoticeMcToUpdateCache(new UpdateCacheObject { Area = area, Region = region, UpdateType = UpdateCacheType.ByRegion });
        }

        /// <summary>
        /// Gate for outgoing notices: nothing is sent from a management site or when notices are
        /// switched off in configuration.
        /// </summary>
        public void NoticeMcToUpdateCache(UpdateCacheObject cacheItem) {
            if (_IsManagementSite) {
                return;
            }
            if (!_IsNoticeUpdateCache) {
                return;
            }
            this.NoticeMcToUpdateCacheNoValidate(cacheItem);
        }

        /// <summary>
        /// Stamps the notice with a hyphen-free GUID check code, the local time, version "1", the
        /// current site id and the machine name. It is added to UpdateCacheObjectPool before the
        /// remote call is made. Any exception, from pooling or from the call, is logged at Info
        /// level and swallowed, so callers cannot tell whether the notice arrived.
        /// </summary>
        public void NoticeMcToUpdateCacheNoValidate(UpdateCacheObject cacheItem) {
            try {
                cacheItem.CheckCode = Guid.NewGuid().ToString("N");
                cacheItem.CheckTime = DateTime.Now;
                cacheItem.CurrentVersion = "1";
                cacheItem.CurrentSiteId = WebConfigHelper.CurrentSiteId;
                cacheItem.MachineName = Environment.MachineName;
                UpdateCacheObjectPool.AddOrUpdate(cacheItem);
                ManagementCenterServiceProxy proxy = new ManagementCenterServiceProxy();
                proxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;
                proxy.NoticeMcToUpdateCache(cacheItem);
            }
            catch (Exception ex) {
                Logger.Info("NoticeMcToUpdateCache", ex.Message);
            }
        }

        /// <summary>
        /// Same selection rule as GetConsoleSubSysIds, but it loads full BOS_SubSystem objects
        /// through the view service. Each object is converted to SubSystem; the IN subquery means
        /// each subsystem appears once.
        /// </summary>
        public List<SubSystem> GetConsoleSubSystem(Context ctx) {
            IViewService viewService = ServiceFactory.GetViewService(ctx);
            OQLFilter filter = new OQLFilter();
            filter.Add(new OQLFilterHeadEntityItem {
                EntityKey = "FBillHead",
                FilterString = @"fid IN (select fsubsysid from t_meta_objecttype a inner join T_META_CONSOLEDETAIL b on a.fid = b.fobjectid
                                                                                        where (a.FModelTypeID = 100 or a.FModelTypeID = 400) and b.FSTATUS = '1')"
            });
            DynamicObject[] subsysObjs = viewService.Load(ctx, "BOS_SubSystem", null, filter);
            List<SubSystem> subsysInfos = new List<SubSystem>();
            foreach (DynamicObject obj in subsysObjs) {
                subsysInfos.Add((SubSystem) obj);
            }
            return subsysInfos;
        }

        /// <summary>
        /// Returns the row count of the form's head table, or 0 when the form does not exist or
        /// NeedGetRecordsCount rejects it. When the form has a form id column, only rows carrying
        /// this form id are counted, since several forms may share one table.
        /// </summary>
        public long GetFormRecordsCount(Context ctx, string formId) {
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            if (!metaService.IsExistMetaObjectType(ctx, formId)) {
                return 0L;
            }
            AbstractBusinessMetadata formMetadata = metaService.Load(ctx, formId, true);
            if (this.NeedGetRecordsCount(formMetadata)) {
                FormMetadata meta = formMetadata as FormMetadata;
                Entity entity = meta.BusinessInfo.Entrys[0];
                // Counts the entity primary key column, so rows with a NULL key would not be
                // counted.
                string strSql = string.Format("select count({0}) as fcount from {1}", entity.EntryPkFieldName, entity.TableName);
                string formIdKey = meta.BusinessInfo.GetForm().FormIdFieldName;
                List<SqlParam> pars = new List<SqlParam>();
                if (!StringUtils.IsEmpty(formIdKey)) {
                    strSql = string.Format("{0} where {1}=@FORMID", strSql, formIdKey);
                    pars.Add(new SqlParam("@FORMID", KDDbType.AnsiString, formId));
                }
                using (IDataReader dr = DBUtils.ExecuteReader(ctx, strSql, pars)) {
                    // The first row is returned directly; the using block disposes the reader on
                    // that path.
                    if (dr.Read()) {
                        return DBReaderUtils.GetValue<long>(dr, "fcount");
                    }
                    dr.Close();
                }
            }
            return 0L;
        }

        /// <summary>
        /// True only for metadata of model type 100 or 400 whose first entity has a table name; a
        /// form with no entities returns false.
        /// </summary>
        private bool NeedGetRecordsCount(AbstractBusinessMetadata formMetadata) {
            if ((formMetadata.ModelTypeId == 400) || (formMetadata.ModelTypeId == 100)) {
                FormMetadata meta = formMetadata as FormMetadata;
                if (meta.BusinessInfo.Entrys.Count == 0) {
                    return false;
                }
                if (!string.IsNullOrWhiteSpace(meta.BusinessInfo.Entrys[0].TableName)) {
                    return true;
                }
            }
            return false;
        }

        public string GetFileServerUrl(Context ctx) {
            if (HttpContext.Current == null) {
                return string.Empty;
            }
            string url = this.GetRequstUrl(ctx);
            url = string.Format("{0}{1}", url, "FileUpLoadServices/");
            return url;
        }

        private string GetFileServerUrl(DynamicObject obj) {
            string url = string.Empty;
            if (obj != null) {
                string protocal = obj["FSCHEME"] as string;
                string ip = obj["FFILESERVERHOST"] as string;
                string port = obj["FPORT"] as string;
                string virDir = obj["FVIRDIR"] as string;
                url = string.Format("{3}://{0}{1}/{2}/", new object[] { ip, string.IsNullOrWhiteSpace(port) ? "" : ":" + port, virDir, protocal });
            }
            return url;
        }

        public string GetRequstUrl(Context ctx) {
            Uri url = HttpContext.Current.Request.Url;
            string port = url.IsDefaultPort ? "" : ":" + url.Port;
            string requestUrl = string.Format("{0}://{1}{2}{3}", new object[] { url.Scheme, url.Host, port, HttpContext.Current.Request.ApplicationPath });
            requestUrl = requestUrl.TrimEnd(new char[] { '/' }) + @"/";
            return requestUrl;
        }

        /// <summary>
        /// The group-level methods below each create a BusinessDataWriter and forward their
        /// arguments unchanged; the Job variants call the writer's matching Job methods.
        /// </summary>
        public string GetFormGroupLevelTableName(Context ctx, string groupTableName) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            return dataWriter.GetFormGroupLevelTableName(groupTableName);
        }

        public string GetFormGroupLevelTableName(Context ctx, string groupTableName, string tempTableName) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            return dataWriter.GetFormGroupLevelTableName(groupTableName, tempTableName);
        }

        public string GetFormGroupLevelTableNameV2(Context ctx, string groupTableName, string tempTableName) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            return dataWriter.GetFormGroupLevelTableNameV2(groupTableName, tempTableName);
        }

        public string GetFormGroupLevelTableById(Context ctx, string groupTableName, string tempTableName, List<long> idList) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            return dataWriter.GetFormGroupLevelTableById(groupTableName, tempTableName, idList);
        }

        public void AddFormGroupLevel(Context ctx, string groupTableName, string groupId) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.AddFormGroupLevel(groupTableName, groupId);
        }

        public void UpdateFormGroupLevel(Context ctx, string groupTableName) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.UpdateFormGroupLevel(groupTableName);
        }

        public void UpdateFormGroupLevelByGroupId(Context ctx, string groupTableName, string groupId) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.UpdateFormGroupLevelByGroupId(groupTableName, groupId);
        }

        public void DeleteFormGroupLevelByGroupId(Context ctx, string groupTableName, object[] objID) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.DeleteFormGroupLevelByGroupId(groupTableName, objID);
        }

        public void AddFormGroupLevelJob(Context ctx, string groupTableName, string groupId) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.AddFormGroupLevelJob(groupTableName, groupId);
        }

        public void UpdateFormGroupLevelByGroupIdJob(Context ctx, string groupTableName, string groupId) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.UpdateFormGroupLevelByGroupIdJob(groupTableName, groupId);
        }

        public void DeleteFormGroupLevelByGroupIdJob(Context ctx, string groupTableName, object[] objId) {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            dataWriter.DeleteFormGroupLevelByGroupIdJob(groupTableName, objId);
        }

        /// <summary>
        /// Always reads the customer group table, whatever form the caller has in mind. The
        /// language table is joined without a locale filter, so a group with several language rows
        /// appears once per language. Returns null when the query yields no table.
        /// </summary>
        public DataRowCollection GetFormGroups(Context ctx) {
            string strSql = "SELECT T.FID,T.FNUMBER,T.FPARENTID,TL.FNAME FROM T_BD_CUSTOMERGROUP T LEFT JOIN T_BD_CUSTOMERGROUP_L TL ON T.FID = TL.FID";
            DataSet ds = DBUtils.ExecuteDataSet(ctx, strSql);
            if (ds == null || ds.Tables.Count <= 0) {
                return null;
            }
            return ds.Tables[0].Rows;
        }

        /// <summary>
        /// Finds the id of the saved fluid-form setting that matches the target form, business
        /// type, layout, reference form and custom key. Returns an empty string for a null context,
        /// a blank target form, no matching row, or any exception (logged at Info).
        /// </summary>
        public string GetFluidSettingsId(Context ctx, FluidSettingArgs args) {
            string fluidSettingsId = string.Empty;
            try {
                if (ctx == null || string.IsNullOrWhiteSpace(args.TargetFormId)) {
                    return fluidSettingsId;
                }
                string tFormId = args.TargetFormId;
                StringBuilder sqlBuilder = new StringBuilder();
                string tLayoutId = args.TargetLayoutId;
                // "showOriginalBill" is replaced by a single space. That value is whitespace, so
                // the blank-layout branch below applies and rows with layout " " or NULL match.
                if (args.TargetLayoutId == "showOriginalBill") {
                    tLayoutId = @" ";
                }
                // Current-user mode: only rows created by @CREATORID, optionally narrowed to one
                // ApplyTo value, highest FAPPLYTO first. There is no TOP clause here; the scalar
                // read takes the first row.
                if (args.CurrentUserOnly) {
                    sqlBuilder.Append(@"SELECT FID FROM T_BAS_FLUIDSETS 
WHERE FFORMID=@FORMID AND FTOBJECTTYPEID=@TOBJECTTYPEID AND 
FTOBJBIZTYPE=@TOBJBIZTYPE AND FCREATORID=@CREATORID");
                    // A blank custom key also matches rows whose key is NULL; a non-blank key must
                    // match exactly. The layout and reference-form conditions below follow the
                    // same pattern.
                    if (string.IsNullOrWhiteSpace(args.CustomKey)) {
                        sqlBuilder.Append(" AND (FCUSTKEY=@CUSTKEY OR FCUSTKEY IS NULL)");
                    }
                    else {
                        sqlBuilder.Append(" AND (FCUSTKEY=@CUSTKEY)");
                    }
                    if (string.IsNullOrWhiteSpace(tLayoutId)) {
                        sqlBuilder.Append(" AND (FTOBJLAYOUTID=@TOBJLAYOUTID OR FTOBJLAYOUTID IS NULL)");
                    }
                    else {
                        sqlBuilder.Append(" AND (FTOBJLAYOUTID=@TOBJLAYOUTID)");
                    }
                    if (string.IsNullOrWhiteSpace(args.RefrenceFormId)) {
                        sqlBuilder.Append(" AND (FTOBJREFTYPEID=@TOBJREFTYPEID OR FTOBJREFTYPEID IS NULL)");
                    }
                    else {
                        sqlBuilder.Append(" AND (FTOBJREFTYPEID=@TOBJREFTYPEID)");
                    }
                    // FluidSettingApplyTo.ALL adds no apply-to condition; any other value is
                    // written into the SQL as its integer.
                    if (args.ApplyTo != FluidSettingApplyTo.ALL) {
                        sqlBuilder.AppendFormat(" AND FAPPLYTO={0}", (int) args.ApplyTo);
                    }
                    sqlBuilder.Append(" ORDER BY FAPPLYTO DESC");
                }
                else {
                    // Shared mode: takes the single highest-FAPPLYTO row that either belongs to
                    // the creator or carries one of the listed apply-to values (-99 for any
                    // creator, or -149 and -199 with creator -1).
                    sqlBuilder.Append(@"SELECT TOP 1 FID FROM T_BAS_FLUIDSETS WHERE FFORMID=@FORMID AND FTOBJECTTYPEID=@TOBJECTTYPEID AND FTOBJBIZTYPE=@TOBJBIZTYPE ");
                    sqlBuilder.AppendFormat("AND (FCREATORID=@CREATORID OR FAPPLYTO={0} OR (FCREATORID=-1 AND FAPPLYTO={1}) OR (FCREATORID=-1 AND FAPPLYTO={2}))",
                        -99, -149, -199);
                    if (string.IsNullOrWhiteSpace(args.CustomKey)) {
                        sqlBuilder.Append(" AND (FCUSTKEY=@CUSTKEY OR FCUSTKEY IS NULL)");
                    }
                    else {
                        sqlBuilder.Append(" AND (FCUSTKEY=@CUSTKEY)");
                    }
                    if (string.IsNullOrWhiteSpace(tLayoutId)) {
                        sqlBuilder.Append(" AND (FTOBJLAYOUTID=@TOBJLAYOUTID OR FTOBJLAYOUTID IS NULL)");
                    }
                    else {
                        sqlBuilder.Append(" AND (FTOBJLAYOUTID=@TOBJLAYOUTID)");
                    }
                    if (string.IsNullOrWhiteSpace(args.RefrenceFormId)) {
                        sqlBuilder.Append(" AND (FTOBJREFTYPEID=@TOBJREFTYPEID OR FTOBJREFTYPEID IS NULL)");
                    }
                    else {
                        sqlBuilder.Append(" AND (FTOBJREFTYPEID=@TOBJREFTYPEID)");
                    }
                    sqlBuilder.Append(" ORDER BY FAPPLYTO DESC");
                }
                List<SqlParam> sqlParam = new List<SqlParam>();
                sqlParam.Add(new SqlParam("@FORMID", KDDbType.AnsiString, FormConst.BOS_FLUIDFORMSETTINGS_ID));
                sqlParam.Add(new SqlParam("@TOBJECTTYPEID", KDDbType.AnsiString, tFormId));
                sqlParam.Add(new SqlParam("@TOBJBIZTYPE", KDDbType.AnsiString, args.BizType));
                // A CreatorId of 0 means the current user.
                sqlParam.Add(new SqlParam("@CREATORID", KDDbType.Int64, args.CreatorId == 0 ? ctx.UserId : args.CreatorId));
                sqlParam.Add(new SqlParam("@TOBJLAYOUTID", KDDbType.AnsiString, tLayoutId));
                sqlParam.Add(new SqlParam("@TOBJREFTYPEID", KDDbType.AnsiString, args.RefrenceFormId));
                sqlParam.Add(new SqlParam("@CUSTKEY", KDDbType.AnsiString, args.CustomKey));
                // The "" default is what comes back when no row matches.
                string tFluidSettingsId = DBUtils.ExecuteScalar<string>(ctx, sqlBuilder.ToString(), "", sqlParam.ToArray());
                fluidSettingsId = tFluidSettingsId;
            }
            catch (Exception ex) {
                fluidSettingsId = string.Empty;
                Logger.Info("BOS", string.Format("{0} is missing! {1}", FormConst.BOS_FLUIDFORMSETTINGS_ID, ex.Message));
            }
            return fluidSettingsId;
        }

        /// <summary>
        /// Lists the layout views of the target form, plus those of forms whose inheritance path
        /// contains it and whose FDEVTYPE is 2, with captions in the chosen locale. A LocaleId of 0
        /// means the user's locale. Returns an empty list for a null context or blank form, and
        /// null (not an empty list) if the query throws.
        /// </summary>
        public List<EnumItem> GetFormAllLayoutView(Context ctx, FluidFormArgs args) {
            List<EnumItem> result = new List<EnumItem>();
            try {
                if (ctx == null || string.IsNullOrWhiteSpace(args.TargetFormId)) {
                    return result;
                }
                string formId = args.TargetFormId;
                int localeId = args.LocaleId == 0 ? ctx.UserLocale.LCID : args.LocaleId;
                // Commas around the id make the LIKE match whole path entries: "F1" gives %,F1,%,
                // which matches ",A,F1," but not ",F10,".
                string inherit = string.Format("%,{0},%", formId);
                StringBuilder sqlBuilder = new StringBuilder();
                sqlBuilder.AppendFormat(@"SELECT T1.FID,T2.FNAME 
FROM {0} T1 INNER JOIN {1} T2 
ON T1.FID=T2.FID 
WHERE (T1.FDEPENDENCYOBJECTID = @FORMID 
 OR T1.FDEPENDENCYOBJECTID in(select FID  from {2} where FDEVTYPE = 2 and FINHERITPATH like @INHERIT)) 
 AND T2.FLOCALEID=@LOCALEID 
ORDER BY T1.FDEPENDENCYOBJECTID DESC, T1.FID ,T2.FLOCALEID", "T_META_OBJECTTYPEVIEW", "T_META_OBJECTTYPEVIEW_L", "T_META_OBJECTTYPE");
                List<SqlParam> listParam = new List<SqlParam>();
                listParam.Add(new SqlParam("@FORMID", KDDbType.AnsiString, formId));
                listParam.Add(new SqlParam("@INHERIT", KDDbType.AnsiString, inherit));
                listParam.Add(new SqlParam("@LOCALEID", KDDbType.Int64, localeId));
                DynamicObjectCollection objs = DBUtils.ExecuteDynamicObject(ctx, sqlBuilder.ToString(), null, null, CommandType.Text, listParam.ToArray());
                for (int i = 0; i < objs.Count; i++) {
                    DynamicObject obj = objs[i];
                    string id = obj["FID"].ToString();
                    EnumItem item = new EnumItem {
                        Caption = new LocaleValue(obj["FNAME"].ToString(), localeId),
                        EnumId = id,
                        Value = id,
                        Seq = i + args.SeqStart
                    };
                    result.Add(item);
                }
            }
            catch (Exception ex) {
                result = null;
                Logger.Info("BOS", string.Format("{0} is missing! {1}", FormConst.BOS_FLUIDFORMSETTINGS_ID, ex.Message));
            }
            return result;
        }

        /// <summary>
        /// Reads the master id of one row of the entity named by entryKey, matched by its entry
        /// primary key. Returns an empty string when the form has no master key field, the row does
        /// not exist, or anything throws; errors are logged with the form id and entry key.
        /// </summary>
        public string GetMasterId(Context ctx, BusinessInfo bInfo, string entryKey, string entryId) {
            string masterId = string.Empty;
            try {
                string masterIdFieldName = bInfo.GetForm().MasterPKFieldName;
                if (string.IsNullOrWhiteSpace(masterIdFieldName)) {
                    return masterId;
                }
                string tableName = bInfo.GetEntity(entryKey).TableName;
                string pkFieldName = bInfo.GetEntity(entryKey).EntryPkFieldName;
                string sql = string.Format(@"Select {0} from {1} where {2} = @ENTRYID", masterIdFieldName, tableName, pkFieldName);
                // The entry id is always passed as an ANSI string parameter, whatever the key's
                // real type.
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@ENTRYID", KDDbType.AnsiString, entryId))) {
                    // If several rows match, the last one read wins.
                    while (reader.Read()) {
                        masterId = reader[masterIdFieldName].ToString();
                    }
                }
            }
            catch (Exception ex) {
                string logInfo = string.Format("FormId:{0},EntryKey:{1}", bInfo.GetForm().Id, entryKey);
                Logger.Error("BusinessDataService_GetMasterId", logInfo, ex);
            }
            return masterId;
        }

        /// <summary>
        /// Lists id, number and name from a group table and its _L table in the user's locale,
        /// ordered by parent, number and name. A blank table name throws ArgumentNullException; a
        /// group with no language row for the locale gets a NULL name.
        /// </summary>
        public DynamicObject[] LoadFormGroupList(Context ctx, string groupTableName) {
            if (string.IsNullOrWhiteSpace(groupTableName)) {
                throw new ArgumentNullException(groupTableName);
            }
            string strSql = string.Format(@"
                              SELECT A.FID ID, A.FNUMBER NUMBER, B.FNAME NAME
                                FROM {0} A
                                LEFT JOIN {0}_L B
                                  ON (A.FID = B.FID AND B.FLOCALEID = {1})
                               ORDER BY A.FPARENTID, A.FNUMBER, B.FNAME", groupTableName, ctx.UserLocale.LCID);
            DynamicObjectCollection result = DBUtils.ExecuteDynamicObject(ctx, strSql.ToString());
            return result.ToArray();
        }

        /// <summary>
        /// Deletes every repair-pool number of all codes belonging to the rule. A blank rule id
        /// throws; database errors are only logged at Info, so the caller cannot tell whether the
        /// pool was cleared.
        /// </summary>
        public void ClearRepairNoPool(Context ctx, string ruleId) {
            if (string.IsNullOrWhiteSpace(ruleId)) {
                throw new ArgumentNullException("ruleId");
            }
            try {
                List<SqlParam> param = new List<SqlParam>() {
                    new SqlParam("@FRULEID", KDDbType.AnsiString, ruleId)
                };
                DBUtils.Execute(ctx, @"DELETE T_BAS_BILLNOREPAIRSOURCE
                                        WHERE FCODEID IN
                                           (SELECT FCODEID
                                              FROM T_BAS_BILLCODES
                                             WHERE FRULEID = @FRULEID )", param);
            }
            catch (Exception ex) {
                Logger.Info("BOS", string.Format("ClearRepairNoPool failed, rule Id = {0}, msg = {1} ", ruleId, ex.Message));
            }
        }

        /// <summary>
        /// Builds the text of a WHERE fragment for the attachment list and returns it for the
        /// caller to embed. Example: bill type BD_X, one inter id 100, entry key FEntity, entry id
        /// 5 and master id 3 on a base-data form give FBILLTYPE = 'BD_X' AND FINTERID = '100' AND
        /// FENTRYKEY='FEntity' AND FENTRYINTERID IN('5','3'). A null key gives an empty string.
        /// </summary>
        public string GetAttachmentListFilter(Context ctx, AttachmentKey attachmentKey, BusinessInfo info) {
            if (attachmentKey == null) {
                return string.Empty;
            }
            string filter = this.GetAllAttachFilter(ctx, attachmentKey, info);
            // Filtering by inter id only stops at the bill-level condition and ignores the entry
            // key.
            if (attachmentKey.FilterMode == AttachFilterMode.FilterByInterId) {
                return filter;
            }
            string result = string.Format(" {0} AND FENTRYKEY = '{1}' AND FENTRYINTERID = '{2}' ", filter, EscapeSql(attachmentKey.EntryKey), EscapeSql(attachmentKey.EntryInterID));
            Form form = info.GetForm();
            // Forms without base-data type control stop at the plain entry-key and entry-id
            // condition.
            if (!form.IsBaseDataTypeControl) {
                return result;
            }
            // Entry id "-1" is matched literally, with no master-id lookup.
            if (attachmentKey.EntryInterID == "-1") {
                result = string.Format(" {0} AND FENTRYKEY = '{1}' AND FENTRYINTERID = '-1' ", filter, EscapeSql(attachmentKey.EntryKey));
            }
            else {
                // For base-data forms the entry's master id is matched as well, so attachments
                // saved against either id are listed. If the lookup fails the master id is empty,
                // and '' is added to the IN list.
                string masterId = this.GetMasterId(ctx, info, attachmentKey.EntryKey, attachmentKey.EntryInterID);
                result = string.Format(" {0} AND FENTRYKEY='{1}' AND FENTRYINTERID IN('{2}','{3}')", filter, EscapeSql(attachmentKey.EntryKey), EscapeSql(attachmentKey.EntryInterID), EscapeSql(masterId));
            }
            return result;
        }

        /// <summary>
        /// Converts with Convert.ToString, so null becomes an empty string, and doubles single
        /// quotes: a'b becomes a''b.
        /// </summary>
        private static string EscapeSql(object value) {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// One id gives an equality test; several give an IN list, e.g. ids 1 and 2 give FINTERID
        /// IN ('1','2'). GetInterIds returns at least one element, because it falls back to
        /// BillInterID when no list is given.
        /// </summary>
        private string GetAllAttachFilter(Context ctx, AttachmentKey attachmentKey, BusinessInfo info) {
            string result;
            List<string> interIds = this.GetInterIds(ctx, attachmentKey, info);
            if (interIds.Count == 1) {
                result = string.Format(" FBILLTYPE = '{0}' AND FINTERID = '{1}' ", EscapeSql(attachmentKey.BillType), EscapeSql(interIds[0]));
            }
            else {
                result = string.Format(" FBILLTYPE = '{0}' AND FINTERID IN ('{1}') ", EscapeSql(attachmentKey.BillType), string.Join(@"','", interIds.Select(id => EscapeSql(id))));
            }
            return result;
        }

        /// <summary>
        /// Starts from BillInterIds, or the single BillInterID when that list is empty, and
        /// de-duplicates. For base-data forms with a non-blank id it also adds the master id of
        /// each loaded record and any id that GetCreateOrgBillIds returns. The list is
        /// de-duplicated again at the end.
        /// </summary>
        private List<string> GetInterIds(Context ctx, AttachmentKey attachmentKey, BusinessInfo info) {
            List<string> allInterIds = new List<string>();
            if (attachmentKey.BillInterIds.Count > 0) {
                allInterIds.AddRange(attachmentKey.BillInterIds);
            }
            else {
                allInterIds.Add(attachmentKey.BillInterID);
            }
            allInterIds = allInterIds.Distinct().ToList<string>();
            Form form = info.GetForm();
            // Returns at once for forms without base-data type control, or when every id is blank,
            // so no records are loaded for them.
            if (!form.IsBaseDataTypeControl || allInterIds.All(a => ObjectUtils.IsNullOrEmptyOrWhiteSpace(a))) {
                return allInterIds;
            }
            IViewService viewService = new ViewService();
            DynamicObject[] objs = viewService.Load(ctx, allInterIds.ToArray(), info.GetDynamicObjectType());
            if (objs.Length <= 0) {
                return allInterIds;
            }
            Dictionary<string, DynamicObject> masterDataObjs = new Dictionary<string, DynamicObject>();
            // Only the first object's type is checked; the objects are loaded with one
            // DynamicObjectType, so the check covers all of them.
            if (objs[0].DynamicObjectType.Properties.Contains(form.MasterIdDynamicProperty.Name)) {
                foreach (DynamicObject obj in objs) {
                    string masterId = ObjectUtils.GetString(obj[form.MasterIdDynamicProperty.Name]);
                    allInterIds.Add(masterId);
                    // Keyed by master id, so when several loaded records share a master the last
                    // one is kept.
                    masterDataObjs[masterId] = obj;
                }
            }
            if (masterDataObjs.Count > 0) {
                List<string> creatOrgBillIds = this.GetCreateOrgBillIds(ctx, info, masterDataObjs);
                allInterIds.AddRange(creatOrgBillIds);
            }
            return allInterIds.Distinct().ToList<string>();
        }

        /// <summary>
        /// Returns the id of the record that sits in its own creating organization, looked up by
        /// master id. Only masters whose loaded record has different create and use organizations
        /// are considered. The form must define both organization fields, or the result is empty.
        /// The loop stops at the first record whose create and use organizations match, so at most
        /// one id is returned.
        /// </summary>
        private List<string> GetCreateOrgBillIds(Context ctx, BusinessInfo info, Dictionary<string, DynamicObject> mDataObjs) {
            List<string> result = new List<string>();
            Form form = info.GetForm();
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(form.CreateOrgFieldKey) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(form.UseOrgFieldKey)) {
                return result;
            }
            Field createOrgField = info.GetField(form.CreateOrgFieldKey);
            Field useOrgField = info.GetField(form.UseOrgFieldKey);
            if ((createOrgField == null) || (useOrgField == null)) {
                return result;
            }
            List<string> noEqualBillIds = new List<string>();
            foreach (KeyValuePair<string, DynamicObject> keyValue in mDataObjs) {
                DynamicObject createOrgObj = keyValue.Value[createOrgField.PropertyName] as DynamicObject;
                DynamicObject userOrgObj = keyValue.Value[useOrgField.PropertyName] as DynamicObject;
                if (((createOrgObj != null) && (userOrgObj != null)) && (ObjectUtils.GetString(createOrgObj["Id"]) != ObjectUtils.GetString(userOrgObj["Id"]))) {
                    noEqualBillIds.Add(keyValue.Key);
                }
            }
            if (noEqualBillIds.Count <= 0) {
                return result;
            }
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            string noEqualIdsStr = string.Join(@"','", noEqualBillIds);
            // Loads only the two organization fields, through the cached view service, for all
            // records sharing the candidate master ids.
            DynamicObject[] viewObjs = viewService.LoadFromCache(ctx, form.Id, new List<SelectorItemInfo> {
                new SelectorItemInfo(createOrgField.Key),
                new SelectorItemInfo(useOrgField.Key)
            }, OQLFilter.CreateHeadEntityFilter(string.Format("{0} IN ('{1}')", form.MasterPKFieldName, noEqualIdsStr)));
            foreach (DynamicObject obj in viewObjs) {
                DynamicObject createOrgObj = obj[createOrgField.PropertyName] as DynamicObject;
                DynamicObject userOrgObj = obj[useOrgField.PropertyName] as DynamicObject;
                if (((createOrgObj != null) && (userOrgObj != null)) && (ObjectUtils.GetString(createOrgObj["Id"]) == ObjectUtils.GetString(userOrgObj["Id"]))) {
                    string masterId = ObjectUtils.GetString(obj["Id"]);
                    result.Add(masterId);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Decides whether the user may open the record for edit or only view. Edit permission
        /// comes first: an edit result whose PermissionAuth is false, or a passed edit check whose
        /// data rule includes pkId, returns true with VIEW, raised to EDIT when
        /// DoAuthIsSameModifyMaker agrees. Otherwise the view permission is tested the same way and
        /// returns true with VIEW. False means neither check granted access; status is VIEW on
        /// every path except the EDIT upgrade.
        /// </summary>
        public bool TryGetStatusByFuncDataAuth(Context ctx, BusinessInfo businessInfo, string parentFormId, string pkId, out OperationStatus status) {
            status = OperationStatus.VIEW;
            Form form = businessInfo.GetForm();
            FormOperation viewOp = form.FormOperations.FirstOrDefault<FormOperation>(o => o.OperationId == FormOperation.Operation_View);
            FormOperation editOp = form.FormOperations.FirstOrDefault<FormOperation>(o => o.OperationId == FormOperation.Operation_Edit);
            // When the form has no view or edit operation, these fixed permission item ids are
            // used in its place.
            string viewFuncId = (viewOp == null) ? "6e44119a58cb4a8e86f6c385e14a17ad" : viewOp.PermissionItemId;
            string editFuncId = (editOp == null) ? "f323992d896745fbaab4a2717c79ce2e" : editOp.PermissionItemId;
            BusinessObject permBusinessObj = new BusinessObject {
                Id = form.Id,
                pkId = pkId,
                SubSystemId = form.SubsysId,
                PermissionControl = form.SupportPermissionControl
            };
            FilterObjectByDataRuleParamenter filterParam = new FilterObjectByDataRuleParamenter(businessInfo, new List<string> { pkId }) {
                // A non-blank parent form id marks the data-rule check as a lookup made from that
                // parent form.
                IsLookUp = !ObjectUtils.IsNullOrEmptyOrWhiteSpace(parentFormId),
                ParentFormId = parentFormId
            };
            IPermissionService permissionService = ServiceHelper.GetService<IPermissionService>();
            PermissionAuthResult authResult = permissionService.FuncPermissionAuth(ctx, permBusinessObj, editFuncId);
            if (!authResult.PermissionAuth) {
                status = OperationStatus.VIEW;
                if (this.DoAuthIsSameModifyMaker(ctx, businessInfo, pkId)) {
                    status = OperationStatus.EDIT;
                }
                return true;
            }
            if (authResult.Passed) {
                // The data rule is applied only to this single pkId; the record passes when it
                // comes back in the filtered list.
                filterParam.PermissionItemId = editFuncId;
                List<string> objIds = permissionService.FilterObjectByDataRule(ctx, filterParam);
                if (objIds.Contains(pkId)) {
                    status = OperationStatus.VIEW;
                    if (this.DoAuthIsSameModifyMaker(ctx, businessInfo, pkId)) {
                        status = OperationStatus.EDIT;
                    }
                    return true;
                }
            }
            authResult = permissionService.FuncPermissionAuth(ctx, permBusinessObj, viewFuncId);
            if (!authResult.PermissionAuth) {
                return true;
            }
            if (authResult.Passed) {
                filterParam.PermissionItemId = viewFuncId;
                List<string> objIds = permissionService.FilterObjectByDataRule(ctx, filterParam);
                if (objIds.Contains(pkId)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false only when the form's global parameter requires the modifier to be the
        /// creator and the record's creator is known, non-zero and a different user. A missing
        /// creator field, global parameter or record, or the setting being off, all give true.
        /// </summary>
        private bool DoAuthIsSameModifyMaker(Context ctx, BusinessInfo businessInfo, string pkId) {
            CreaterField createrField = this.GetCreaterField(businessInfo);
            if (createrField == null) {
                return true;
            }
            string formId = businessInfo.GetForm().Id;
            string pkName = businessInfo.GetForm().PkFieldName;
            ISystemParameterService systemParameterService = ServiceHelper.GetService<ISystemParameterService>();
            DynamicObject globalParameter = systemParameterService.LoadBillGlobalParameterWithCache(ctx, new string[] { formId }).FirstOrDefault<DynamicObject>();
            if (globalParameter == null) {
                return true;
            }
            bool sameModifyMaker = new BillGlobalParameter(globalParameter).IsSameModifyMaker;
            if (!sameModifyMaker) {
                return true;
            }
            List<SelectorItemInfo> selectFields = new List<SelectorItemInfo> { new SelectorBDItemInfo(createrField.Key) };
            // A string key is quoted with quotes doubled; a numeric key is written into the filter
            // as it stands.
            string where = (businessInfo.GetForm().PkFieldType == EnumPkFieldType.String) ? string.Format("{0} = '{1}'", pkName, EscapeSql(pkId)) : string.Format("{0} = {1}", pkName, pkId);
            OQLFilter filter = OQLFilter.CreateHeadEntityFilter(where);
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            DynamicObject modifyObject = viewService.LoadFromCache(ctx, formId, selectFields, filter).FirstOrDefault<DynamicObject>();
            if (modifyObject == null) {
                return true;
            }
            long createrId = 0L;
            // A creator on the head is read from the record itself; one on a sub-head comes from
            // the first row of that sub-head collection, and stays 0 when the collection is empty.
            if (createrField.Entity is HeadEntity) {
                createrId = Convert.ToInt64(createrField.RefIDDynamicProperty.GetValue(modifyObject));
            }
            else if (createrField.Entity is SubHeadEntity) {
                DynamicObjectCollection entityObjectCollection = createrField.Entity.DynamicProperty.GetValue(modifyObject) as DynamicObjectCollection;
                if ((entityObjectCollection != null) && (entityObjectCollection.Count > 0)) {
                    createrId = Convert.ToInt64(createrField.RefIDDynamicProperty.GetValue(entityObjectCollection[0]));
                }
            }
            return createrId == 0L || ctx.UserId == createrId;

        }

        /// <summary>
        /// Returns the first CreaterField on the first entity; failing that, the first one on any
        /// SubHeadEntity, in entity order. Null when the form has none.
        /// </summary>
        private CreaterField GetCreaterField(BusinessInfo billInfo) {
            CreaterField result = billInfo.Entrys[0].Fields.FirstOrDefault<Field>(f => f is CreaterField) as CreaterField;
            if (result == null) {
                List<Entity> subHeadEntitys = (from a in billInfo.Entrys
                                               where a is SubHeadEntity
                                               select a).ToList<Entity>();
                foreach (Entity subHeadEntity in subHeadEntitys) {
                    result = subHeadEntity.Fields.FirstOrDefault<Field>(f => f is CreaterField) as CreaterField;
                    if (result != null) {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the distinct group ids of filter conditions with their custom flag, ordered by
        /// group id. Unless containPreset is true, only custom groups (FISCUST '1') are listed.
        /// </summary>
        public DynamicObject[] LoadFilterGroupList(Context ctx, bool containPreset = false) {
            string sql = @"SELECT DISTINCT FCONDITIONTYPEID, FISCUST FROM T_MDL_FILTERCONDITION ";
            if (!containPreset) {
                sql += " WHERE FISCUST ='1'";
            }
            sql += " ORDER BY FCONDITIONTYPEID";
            DynamicObjectCollection result = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, new SqlParam[0]);
            return result.ToArray();
        }

        /// <summary>
        /// Only conditions that have a language row for the user's locale are returned, ordered by
        /// FSEQ.
        /// </summary>
        public DynamicObject[] LoadFilterSymbolList(Context ctx, int groupId) {
            string sql = @"
                                SELECT F.FID, F.FOPERATE, FL.FNAME, F.FCONDITIONTYPEID
                                  FROM T_MDL_FILTERCONDITION F
                                 INNER JOIN T_MDL_FILTERCONDITION_L FL
                                    ON F.FID = FL.FID
                                 WHERE F.FCONDITIONTYPEID = @FCONDITIONTYPEID AND FL.FLOCALEID = @FLOCALEID
                                 ORDER BY F.FSEQ ";
            SqlParam[] param = new SqlParam[] {
                new SqlParam("@FCONDITIONTYPEID", KDDbType.Int32, groupId),
                new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID)
            };
            DynamicObjectCollection result = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, param);
            return result.ToArray();
        }

        /// <summary>
        /// Returns every preset condition (FISCUST '0') with its name in the user's locale, ordered
        /// by group and sequence.
        /// </summary>
        public DynamicObject[] LoadPresetFilter(Context ctx) {
            string sql = @"SELECT A.FID, A.FCONDITIONTYPEID, A.FOPERATE, B.FNAME, A.FSEQ
                               FROM T_MDL_FILTERCONDITION A
                              INNER JOIN T_MDL_FILTERCONDITION_L B
                                 ON A.FID = B.FID
                              WHERE B.FLOCALEID = @FLOCALEID
                                AND A.FISCUST = '0'
                              ORDER BY A.FCONDITIONTYPEID, A.FSEQ ";
            SqlParam[] param = new SqlParam[] { new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
            DynamicObjectCollection result = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, param);
            return result.ToArray();
        }

        /// <summary>
        /// Copies the filter conditions with the given ids, and all their language rows, into a
        /// custom group. A groupId of -1 creates a new group numbered one above the highest id over
        /// 100000 (100001 if there is none; highest 100005 gives 100006). Returns false when the
        /// source rows or their language rows are missing, or an insert affects nothing. The filter
        /// metadata cache is cleared only on success.
        /// </summary>
        public bool InsertSymbolGroup(Context ctx, int[] insertIds, int groupId) {
            if (insertIds.Length == 0) {
                // An empty id array throws before any query runs.
                throw new KDException(string.Empty, "insertIds length is zero");
            }
            string queryConditionSql = string.Format(@"SELECT 
                                    FID,
                                    FCONDITIONTYPEID,
                                    FSEQ,
                                    FOPERATE,
                                    FINPUTCTLTYPE,
                                    FDATASOURCETYPE,
                                    FDATAFIELDINDEX,
                                    FVALUE,
                                    FINPUT,
                                    FCLASSNAME
                               FROM T_MDL_FILTERCONDITION 
                              WHERE FID IN ({0})", string.Join(",", insertIds));
            string queryConditionLangSql = string.Format(@"
                        SELECT FPKID, FID, FLOCALEID, FNAME, FDATASOURCE, FTOOLTIP
                          FROM T_MDL_FILTERCONDITION_L
                         WHERE FID IN ({0})", string.Join(",", insertIds));
            DataSet baseDs = DBUtils.ExecuteDataSet(ctx, CommandType.Text, queryConditionSql, null);
            DataSet langDs = DBUtils.ExecuteDataSet(ctx, CommandType.Text, queryConditionLangSql, null);
            // Both source queries must return rows, otherwise nothing is written.
            if ((baseDs == null) || (baseDs.Tables[0].Rows.Count == 0)) {
                return false;
            }
            if ((langDs == null) || (langDs.Tables[0].Rows.Count == 0)) {
                return false;
            }
            string maxGroupIdSql = @"SELECT ISNULL(MAX(FCONDITIONTYPEID), 100000) + 1
                                       FROM T_MDL_FILTERCONDITION
                                      WHERE FCONDITIONTYPEID > 100000";
            // A false return inside the scope skips Complete, so the rows inserted so far are not
            // committed.
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required)) {
                int currentGroupId = groupId;
                if (currentGroupId == -1) {
                    currentGroupId = DBUtils.ExecuteScalar<int>(ctx, maxGroupIdSql, -1, new SqlParam[0]);
                }
                for (int rowIndex = 0; rowIndex < baseDs.Tables[0].Rows.Count; rowIndex++) {
                    // Each copied row gets the next id above 100000. The insert of the previous
                    // row runs in the same transaction and is counted, so ids do not repeat within
                    // one call.
                    string maxIdSql = @"SELECT ISNULL(MAX(FID), 100000) + 1 FROM T_MDL_FILTERCONDITION WHERE FID > 100000";
                    int id = DBUtils.ExecuteScalar<int>(ctx, maxIdSql, -1, new SqlParam[0]);
                    DataRow rowBase = baseDs.Tables[0].Rows[rowIndex];
                    // Numeric columns are written as they stand; text columns are quoted with
                    // EscapeSql. FISCUST is fixed at 1, so every copy becomes a custom condition.
                    string insertSql = string.Format(@"
                    INSERT INTO T_MDL_FILTERCONDITION
                    (FID,
                     FCONDITIONTYPEID,
                     FSEQ,
                     FOPERATE,
                     FINPUTCTLTYPE,
                     FDATASOURCETYPE,
                     FDATAFIELDINDEX,
                     FVALUE,
                     FINPUT,
                     FCLASSNAME,
                     FISCUST)
                    VALUES
                    ({9},
                    {0},
                    {1},
                    '{2}',
                    {3},
                    {4},
                    {5},
                    '{6}',
                    {7},
                    '{8}',
                    1)", currentGroupId, rowBase["FSEQ"], EscapeSql(rowBase["FOPERATE"]), rowBase["FINPUTCTLTYPE"], rowBase["FDATASOURCETYPE"], rowBase["FDATAFIELDINDEX"], EscapeSql(rowBase["FVALUE"]), rowBase["FINPUT"], EscapeSql(rowBase["FCLASSNAME"]), id);
                    if (DBUtils.Execute(ctx, insertSql) <= 0) {
                        return false;
                    }
                    // The source row's id selects its language rows from the data set loaded
                    // earlier; the copies point to the new id.
                    int linkId = int.Parse(rowBase["FID"].ToString());
                    DataRow[] langRows = langDs.Tables[0].Select(string.Format("FID = {0}", linkId));
                    foreach (DataRow rowLang in langRows) {
                        string insertLangSql = string.Format(@"
                          INSERT INTO T_MDL_FILTERCONDITION_L
                          (FPKID, FID, FLOCALEID, FNAME, FDATASOURCE, FTOOLTIP)
                          VALUES
                          ((SELECT ISNULL(MAX(FPKID), 100000) + 1 FROM T_MDL_FILTERCONDITION_L  WHERE FPKID > 100000),
                           {0},
                           {1},
                           '{2}',
                           '{3}',
                           '{4}')", id, rowLang["FLOCALEID"], EscapeSql(rowLang["FNAME"]), EscapeSql(rowLang["FDATASOURCE"]), EscapeSql(rowLang["FTOOLTIP"]));
                        if (DBUtils.Execute(ctx, insertLangSql) <= 0) {
                            return false;
                        }
                    }
                }
                scope.Complete();
            }
            this.ClearFilterMetaDataCache(ctx);
            return true;
        }

        /// <summary>
        /// Makes the group's conditions match updateIds. Ids in updateIds that are not in the group
        /// are copied in through InsertSymbolGroup, and group members missing from updateIds are
        /// deleted with their language rows. Example: group {100001, 100002} and updateIds {100002,
        /// 5} copy condition 5 and delete 100001. Members lacking a language row in the user's
        /// locale are not loaded, so they are never deleted here.
        /// </summary>
        public bool UpdateSymbolGroup(Context ctx, int[] updateIds, int updateGroupId) {
            List<int> originIds = new List<int>();
            DynamicObject[] linksOrigin = this.LoadFilterSymbolList(ctx, updateGroupId);
            if ((linksOrigin != null) && (linksOrigin.Length > 0)) {
                originIds = Enumerable.Select<DynamicObject, int>(linksOrigin, s => int.Parse(s["FID"].ToString())).ToList<int>();
            }
            List<int> deleteLinkIds = Enumerable.Where<int>(originIds, originId => !Enumerable.Contains<int>(updateIds, originId)).ToList<int>();
            List<int> insertLinkIds = Enumerable.Where<int>(updateIds, updateId => !originIds.Contains(updateId)).ToList<int>();
            // InsertSymbolGroup opens its own Required scope, which joins this one, so a failed
            // delete also discards the inserted copies.
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required)) {
                if (insertLinkIds.Count > 0) {
                    bool sucInsert = this.InsertSymbolGroup(ctx, insertLinkIds.ToArray(), updateGroupId);
                    if (!sucInsert) {
                        return false;
                    }
                }
                if (deleteLinkIds.Count > 0) {
                    string deleteLinkSql = string.Format("DELETE T_MDL_FILTERCONDITION WHERE FID IN ({0})", string.Join(",", deleteLinkIds));
                    string deleteLinkLangSql = string.Format("DELETE T_MDL_FILTERCONDITION_L WHERE FID IN ({0})", string.Join(",", deleteLinkIds));
                    List<string> sql = new List<string>() { deleteLinkSql, deleteLinkLangSql };
                    // Both deletes are sent in one batch; a total of zero or less is treated as
                    // failure and the scope is left without Complete.
                    int sucDelete = DBUtils.ExecuteBatch(ctx, sql, 2);
                    if (sucDelete <= 0) {
                        return false;
                    }
                }
                scope.Complete();
            }
            this.ClearFilterMetaDataCache(ctx);
            return true;
        }

        /// <summary>
        /// Drops the cached filter metadata for the context's area, so new or removed symbols show
        /// up on the next load.
        /// </summary>
        private void ClearFilterMetaDataCache(Context ctx) {
            CacheUtil.ClearCache(ctx.GetAreaCacheKey(), "FormMetaDataCache", "GetCachedFilterMetaData");
        }

        /// <summary>
        /// Deletes a custom group's language rows first, while the main rows still exist for the
        /// subquery, then the main rows. Preset conditions are never touched. Returns false,
        /// leaving the scope uncommitted, when either delete affects no row, including a group with
        /// no language rows.
        /// </summary>
        public bool DeleteSymbolGroup(Context ctx, int groupId) {
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required)) {
                string deleteLinkLangSql = @"
                      DELETE T_MDL_FILTERCONDITION_L
                        WHERE FID IN (SELECT FID
                                        FROM T_MDL_FILTERCONDITION
                                       WHERE FISCUST = '1'
                                         AND FCONDITIONTYPEID = @FCONDITIONTYPEID)";
                SqlParam param = new SqlParam("@FCONDITIONTYPEID", KDDbType.Int32, groupId);
                bool sucDeleteLang = DBUtils.Execute(ctx, deleteLinkLangSql, param) > 0;
                if (!sucDeleteLang) {
                    return false;
                }
                string deleteLinkSql = @"DELETE T_MDL_FILTERCONDITION 
                                WHERE FISCUST = '1' AND FCONDITIONTYPEID = @FCONDITIONTYPEID";
                bool sucDelete = DBUtils.Execute(ctx, deleteLinkSql, param) > 0;
                if (!sucDelete) {
                    return false;
                }
                scope.Complete();
            }
            this.ClearFilterMetaDataCache(ctx);
            return true;
        }

        /// <summary>
        /// For each group table: adds an FFullParentPath column to its _L table when missing, and
        /// records or updates its full-path settings in T_BAS_FULLPATHGROUPINFO. Then it clears
        /// that group's cached rows. Object caches for all listed forms and the full-path cache are
        /// cleared at the end. Always returns true; failures surface as exceptions.
        /// </summary>
        public bool UpdateGroupTableScheme(Context ctx, List<GroupFieldUpdate> groupUpdateList) {
            List<string> tagObjIds = new List<string>();
            foreach (GroupFieldUpdate entity in groupUpdateList) {
                // The ALTER runs only when the column is absent, so repeated calls do not fail on
                // an existing column.
                if (!DBUtils.IsExistTableField(ctx, string.Format("{0}_L", entity.TableName), "FFullParentPath")) {
                    string strSql = string.Format("ALTER TABLE {0}_L ADD({1} NVARCHAR(1000) DEFAULT ' ' )", entity.TableName, "FFullParentPath");
                    DBUtils.Execute(ctx, strSql);
                }
                string strQuery = "SELECT 1 FROM T_BAS_FULLPATHGROUPINFO WHERE FTABLENAME=@FTABLENAME";
                // Existence is checked by table name, but the update below matches form id and
                // group key, so a table registered under another form keeps its old split
                // character.
                bool bExits = DBUtils.ExecuteScalar<int>(ctx, strQuery, 0, new SqlParam[] { new SqlParam("@FTABLENAME", KDDbType.AnsiString, entity.TableName), }) > 0;
                if (!bExits) {
                    string strSql = "INSERT INTO T_BAS_FULLPATHGROUPINFO(FID,FFORMID,FGROUPKEY,FTABLENAME,FSTATUS,FSPLITCHAR) \r\n                          VALUES(@FID,@FFORMID,@FGROUPKEY,@FTABLENAME,1,@FSPLITCHAR)";
                    List<SqlParam> list = new List<SqlParam>
                    {
                        new SqlParam("@FID", KDDbType.AnsiString, Guid.NewGuid().ToString()),
                        new SqlParam("@FFORMID", KDDbType.AnsiString, entity.ObjectTypeId),
                        new SqlParam("@FGROUPKEY", KDDbType.AnsiString, entity.GroupFieldKey),
                        new SqlParam("@FTABLENAME", KDDbType.AnsiString, entity.TableName),
                        new SqlParam("@FSPLITCHAR", KDDbType.AnsiString, entity.SplitChar),
                    };
                    tagObjIds.Add(entity.ObjectTypeId);
                    DBUtils.Execute(ctx, strSql, list);
                }
                else {
                    string strSql = "UPDATE T_BAS_FULLPATHGROUPINFO SET FSPLITCHAR=@FSPLITCHAR WHERE FFORMID=@FFORMID AND FGROUPKEY=@FGROUPKEY";
                    List<SqlParam> list = new List<SqlParam>
                    {
                        new SqlParam("@FFORMID", KDDbType.AnsiString, entity.ObjectTypeId),
                        new SqlParam("@FGROUPKEY", KDDbType.AnsiString, entity.GroupFieldKey),
                        new SqlParam("@FSPLITCHAR", KDDbType.AnsiString, entity.SplitChar),
                    };
                    tagObjIds.Add(entity.ObjectTypeId);
                    DBUtils.Execute(ctx, strSql, list);
                }
                ClearFormGroupCache(ctx, entity.ObjectTypeId, entity.GroupFieldKey);
            }

            FormDBUtils.RemoveObjectCache(ctx, tagObjIds.ToArray<string>());
            CacheUtil.ClearCache(ctx.DBId, "BOS_FullPathCacheRegion", "BOS_FullPathCacheKey");

            return true;
        }

        /// <summary>
        /// Removes from the data-entity cache every group row of the form's group field. It loads
        /// the BOS_FORMGROUP metadata and points its head entity at the group field's table, so the
        /// object type built afterwards refers to that table. Then it reads all FIDs of the table
        /// and evicts them. It returns quietly when the form, the group field or the group metadata
        /// is missing.
        /// </summary>
        private static void ClearFormGroupCache(Context ctx, string formId, string groupKey) {
            FormMetadata formMetadata = new MetaDataService().Load(ctx, formId, true) as FormMetadata;
            if (formMetadata == null) {
                return;
            }
            GroupField groupField = formMetadata.BusinessInfo.GetField(groupKey) as GroupField;
            if (groupField == null) {
                return;
            }
            FormMetadata formGroupMetadata = new MetaDataService().Load(ctx, "BOS_FORMGROUP", true) as FormMetadata;
            if (formGroupMetadata == null) {
                return;
            }

            formGroupMetadata.BusinessInfo.GetEntity(0).TableName = groupField.TableName;
            List<string> billPkList = new List<string>();
            string sqlPk = string.Format("SELECT  FID FROM {0} ", groupField.TableName);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sqlPk)) {
                while (reader.Read()) {
                    billPkList.Add(reader[0].ToString());
                }
            }
            DynamicObjectType objectType = formGroupMetadata.BusinessInfo.GetDynamicObjectType(true);
            using (DataEntityCacheManager dataCacheManager = new DataEntityCacheManager(ctx, objectType)) {
                if ((billPkList != null) && (billPkList.Count > 0)) {
                    dataCacheManager.RemoveCacheByPrimaryKeys(billPkList);
                }
            }

        }

        /// <summary>
        /// Rebuilds full-path data for each listed group. SQL Server has its own routine, Oracle,
        /// OceanBase and DM share another, and any other database type is skipped. Always returns
        /// true.
        /// </summary>
        public bool UpdateGroupFieldPathData(Context ctx, List<GroupFieldUpdate> groupUpdateList, EnumUpdateField updateField) {
            HashSet<long> groupIds = new HashSet<long>();
            foreach (GroupFieldUpdate item in groupUpdateList) {
                if (ctx.DatabaseType == DatabaseType.MS_SQL_Server) {
                    this.UpdateGroupPathDataSqlServer(ctx, item, updateField);
                }
                else if ((ctx.DatabaseType == DatabaseType.Oracle) || (ctx.DatabaseType == DatabaseType.OceanBase) || (ctx.DatabaseType == DatabaseType.DM)) {
                    this.UpdateGroupPathDataOracle(ctx, item, updateField);
                }
                groupIds.Add(item.StartGroupId);
            }
            return true;
        }

        /// <summary>
        /// Only FULLPATHNAME is handled; other update fields do nothing. A recursive query builds,
        /// per locale, each group's path from the roots (FPARENTID 0) joined by SplitChar, e.g.
        /// root A and child B with "/" give A/B. START WITH and CONNECT BY limit the merge to the
        /// starting subtree, and FFULLPARENTPATH is updated in _L.
        /// </summary>
        private void UpdateGroupPathDataOracle(Context ctx, GroupFieldUpdate model, EnumUpdateField updateField) {
            string sonName = "FID";
            // With UPDATECHILD the walk starts from the direct children of StartGroupId (rows
            // whose parent is it); otherwise it starts at the group itself.
            if (model.UpdateType == UpdateDataType.UPDATECHILD) {
                sonName = "FPARENTID";
            }
            StringBuilder sbSQL = new StringBuilder();
            if (updateField == EnumUpdateField.FULLPATHNAME) {
                sbSQL.AppendFormat(@"/*dialect*/
                    MERGE INTO {0}_L A
                    USING (SELECT FID, FPARENTID, FFULLPATHNAME, FLOCALEID FROM
                    (WITH T1(FID, FPARENTID, FLOCALEID, FFULLPATHNAME) 
                    AS (SELECT A1.FID,
                               A2.FPARENTID,
                               A1.FLOCALEID,
                               TO_CHAR(FNAME) AS FFULLPATHNAME
                          FROM {0}_L A1
                         INNER JOIN {0} A2
                            ON A1.FID =
                               A2.FID
                         WHERE A2.FPARENTID = 0
                        UNION ALL                                                                  
                        SELECT T2.FID,
                               T2.FPARENTID,
                               T3.FLOCALEID,
                               T1.FFULLPATHNAME || '{2}' ||
                               TO_CHAR(T3.FNAME) AS FFULLPATHNAME
                          FROM {0} T2
                         INNER JOIN T1
                            ON T2.FPARENTID =
                               T1.FID
                         INNER JOIN {0}_L T3
                            ON T2.FID =
                               T3.FID AND T1.FLOCALEID =
                           T3.FLOCALEID) SEARCH DEPTH FIRST BY FID SET ORDER1
                    SELECT FID, FPARENTID, FLOCALEID, FFULLPATHNAME
                      FROM T1
                     ORDER BY ORDER1) B         
          START WITH {3} = {1} AND FLOCALEID = {4} --需要通过FLOCALEID来去重复，否则START with connect by可能重复
         CONNECT BY PRIOR FID = FPARENTID ) B
                          ON (A.FID = B.FID AND A.FLOCALEID = B.FLOCALEID) WHEN MATCHED THEN
                        UPDATE
                           SET A.FFULLPARENTPATH = B.FFULLPATHNAME", model.TableName, model.StartGroupId, model.SplitChar, sonName, ctx.UserLocale.LCID);
                DBUtils.Execute(ctx, sbSQL.ToString());
            }

        }

        /// <summary>
        /// Builds a recursive CTE of full path names per group and locale, starting from the roots
        /// (FPARENTID 0), e.g. A then A/B with split character "/". For FULLPATHNUMBER it appends
        /// an update of FNUMBER joined to the CTE; for FULLPATHNAME it updates FFULLPARENTPATH in
        /// _L.
        /// </summary>
        private void UpdateGroupPathDataSqlServer(Context ctx, GroupFieldUpdate model, EnumUpdateField updateField) {
            StringBuilder sbSQL = new StringBuilder();
            string strSqlCte = string.Format(@"/*dialect*/
                WITH CTE AS
                 (SELECT T1.FID,
                         FNUMBER,
                         FPARENTID,
                         FFULLPARENTID,
                         T2.FLOCALEID,
                         T2.FNAME,
                         FFULLPATHNAME = CAST(T2.FNAME AS NVARCHAR(MAX))
                    FROM {0} T1
                   INNER JOIN {0}_L T2
                      ON T1.FID = T2.FID
                   WHERE T1.FPARENTID = 0
                  UNION ALL
                  SELECT G.FID,
                         G.FNUMBER,
                         G.FPARENTID,
                         G.FFULLPARENTID,
                         T4.FLOCALEID,
                         T4.FNAME,
                         CAST(CTE.FFULLPATHNAME + '{1}' + T4.FNAME AS NVARCHAR(MAX)) AS FFULLPATHNAME
                    FROM CTE
                   INNER JOIN {0} AS G
                      ON CTE.FID = G.FPARENTID
                   INNER JOIN {0}_L T4
                      ON G.FID = T4.FID)", model.TableName, model.SplitChar);
            sbSQL.AppendFormat(strSqlCte);
            if (updateField == EnumUpdateField.FULLPATHNUMBER) {
                sbSQL.AppendFormat(@"/*dialect*/
                    UPDATE {0}
                       SET FNUMBER = B.FFULLPATHNUMBER FROM {0} A INNER JOIN CTE B ON A.FID = B.FID
                     WHERE A.FID = B.FID", model.TableName);
                // UPDATESELF narrows the update to the start group and rows whose FFULLPARENTID
                // contains ".<id>", e.g. %.12% for group 12. Other update types rewrite the whole
                // table.
                if (model.UpdateType == UpdateDataType.UPDATESELF) {
                    sbSQL.AppendFormat(" AND (A.FFULLPARENTID LIKE '%.{0}%' OR A.FID ={0})", model.StartGroupId);
                }
                DBUtils.Execute(ctx, sbSQL.ToString());
            }
            // The CTE text is added again because a CTE belongs to one statement only and cannot
            // be reused by the next.
            sbSQL.Clear();
            if (updateField == EnumUpdateField.FULLPATHNAME) {
                sbSQL.AppendFormat(strSqlCte);
                sbSQL.AppendFormat(@"
                    UPDATE {0}_L
                       SET FFULLPARENTPATH = B.FFULLPATHNAME FROM {0}_L A INNER JOIN CTE B ON A.FID = B.FID AND A.FLOCALEID = B.FLOCALEID
                     WHERE A.FID = B.FID", model.TableName);
                if (model.UpdateType == UpdateDataType.UPDATESELF) {
                    sbSQL.AppendFormat(" AND (B.FFULLPARENTID LIKE '%.{0}%' OR B.FID ={0})", model.StartGroupId);
                }
                DBUtils.Execute(ctx, sbSQL.ToString());
            }

        }

        /// <summary>
        /// Returns true as soon as one editable group field of the form has a value on dataObject
        /// with at least one child row in its lookup table (a row whose FPARENTID is that value).
        /// Groups marked NotAllow, non-GroupField groups, groups without a lookup object and empty
        /// values are skipped.
        /// </summary>
        public bool IsHaveChildGroup(Context context, BusinessInfo businessInfo, DynamicObject dataObject) {
            Form form = businessInfo.GetForm();
            if ((form.FormGroups == null) || (form.FormGroups.Count == 0)) {
                return false;
            }
            foreach (FormGroup item in form.FormGroups) {
                if (((item == null) || (item.AllowEidt == GroupAllowInputMode.NotAllow)) || (item.GroupField == null)) {
                    continue;
                }
                GroupField groupField = item.GroupField as GroupField;
                if (groupField == null) {
                    continue;
                }
                LookUpObject lookUpObject = groupField.LookUpObject;
                if (lookUpObject == null) {
                    continue;
                }
                DynamicObject fieldValue = null;
                // The value is read through a temporary form model proxy bound to dataObject; the
                // proxy is disposed once the value is read.
                using (DynamicFormModelProxy proxy = DynamicFormModelHelper.CreateModelProxy(context, businessInfo, null)) {
                    proxy.DataObject = dataObject;
                    fieldValue = proxy.GetValue(groupField) as DynamicObject;
                }
                if (fieldValue == null) {
                    continue;
                }
                object value = fieldValue["Id"];
                string strSql = string.Format("select top 1 {1} from {0} where FPARENTID = @FPARENTID ", lookUpObject.TableName, lookUpObject.PkFieldName);
                List<SqlParam> listPars = new List<SqlParam>();
                // The parameter type follows the form's primary key type, not the group table's.
                if (form.PkFieldType == EnumPkFieldType.String) {
                    listPars.Add(new SqlParam("@FPARENTID", KDDbType.AnsiString, value.ToString()));
                }
                else {
                    listPars.Add(new SqlParam("@FPARENTID", KDDbType.Int64, Convert.ToInt64(value)));
                }
                using (IDataReader dr = DBUtils.ExecuteReader(context, strSql, listPars)) {
                    if (dr.Read()) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when any flex item detail row stores groupId in a flex column whose value
        /// source refers to the group field's table. A null field, blank table, blank or
        /// non-numeric groupId, or no such flex columns all give false.
        /// </summary>
        public bool IsUsedGroupFieldForFlex(Context context, BusinessInfo businessInfo, GroupField groupField, string groupId) {
            if ((((groupField == null) || string.IsNullOrWhiteSpace(groupField.TableName)) || string.IsNullOrWhiteSpace(groupId))) {
                return false;
            }
            string strSql = @"
                        SELECT B.FFLEXNUMBER
                          FROM T_META_OBJECTTYPEREF A
                         INNER JOIN T_BD_FLEXITEMPROPERTY B
                            ON A.FREFOBJECTTYPEID = B.FVALUESOURCE
                         WHERE A.FTABLENAME = @FTABLENAME";
            List<SqlParam> listPars = new List<SqlParam>() { new SqlParam("@FTABLENAME", KDDbType.AnsiString, groupField.TableName) };
            List<string> flexItemList = new List<string>();
            using (IDataReader dr = DBUtils.ExecuteReader(context, strSql, listPars)) {
                while (dr.Read()) {
                    if ((dr[0] != null) && !string.IsNullOrWhiteSpace(dr[0].ToString())) {
                        flexItemList.Add(dr[0].ToString());
                    }
                }
            }
            if (flexItemList.Count == 0) {
                return false;
            }
            long groupID;
            if (!long.TryParse(groupId, out groupID)) {
                return false;
            }
            SqlParam[] pars = new SqlParam[] { new SqlParam("@GROUPID", KDDbType.Int64, groupID) };
            StringBuilder strSqlBuilder = new StringBuilder();
            // Builds one OR test per flex column, e.g. columns FF1 and FF2 give FF1 = @GROUPID OR
            // FF2 = @GROUPID. The Substring below cuts the trailing "OR".
            strSqlBuilder.AppendLine("SELECT 1 FROM T_BD_FLEXITEMDETAILV WHERE ");
            foreach (string flex in flexItemList) {
                strSqlBuilder.AppendFormat(" {0} = @GROUPID OR", flex);
            }
            string strSqlCheck = strSqlBuilder.ToString().Substring(0, strSqlBuilder.ToString().Length - 2);
            return DBUtils.ExecuteScalar<int>(context, strSqlCheck, 0, pars) > 0;
        }

        /// <summary>
        /// Runs the same flex column lookup as IsUsedGroupFieldForFlex and returns the column
        /// names, skipping blank ones.
        /// </summary>
        private List<string> GetGroupFieldFlexColName(Context context, GroupField groupField) {
            string strSql = @"
                        SELECT B.FFLEXNUMBER
                          FROM T_META_OBJECTTYPEREF A
                         INNER JOIN T_BD_FLEXITEMPROPERTY B
                            ON A.FREFOBJECTTYPEID = B.FVALUESOURCE
                         WHERE A.FTABLENAME = @FTABLENAME";
            List<SqlParam> listPars = new List<SqlParam>() { new SqlParam("@FTABLENAME", KDDbType.AnsiString, groupField.TableName) };
            List<string> flexItemList = new List<string>();
            using (IDataReader dr = DBUtils.ExecuteReader(context, strSql, listPars)) {
                while (dr.Read()) {
                    if ((dr[0] != null) && !string.IsNullOrWhiteSpace(dr[0].ToString())) {
                        flexItemList.Add(dr[0].ToString());
                    }
                }
            }
            return flexItemList;
        }

        /// <summary>
        /// Batch form of IsUsedGroupFieldForFlex: returns the distinct ids that appear in any
        /// linked flex column, in the order of groupIds. A single id is passed to
        /// IsUsedGroupFieldForFlex, which repeats the column lookup. Several ids are checked with
        /// one query. Example: ids 7 and 9, with one detail row holding 9 in FF1, give [9].
        /// </summary>
        public List<long> GetUsedGroupFieldForFlex(Context context, BusinessInfo businessInfo, GroupField groupField, List<long> groupIds) {
            List<long> result = new List<long>();
            if ((((groupField == null) || string.IsNullOrWhiteSpace(groupField.TableName)) || ListUtils.IsEmpty<long>(groupIds))) {
                return result;
            }
            List<string> flexItemList = this.GetGroupFieldFlexColName(context, groupField);
            if (ListUtils.IsEmpty<string>(flexItemList)) {
                return result;
            }
            groupIds = groupIds.Distinct<long>().ToList<long>();
            if (groupIds.Count == 1) {
                if (this.IsUsedGroupFieldForFlex(context, businessInfo, groupField, groupIds[0].ToString())) {
                    result.Add(groupIds[0]);
                }
            }
            else {
                StringBuilder strSqlCheck = new StringBuilder();
                string strGroupId = string.Join<long>(",", groupIds);
                string fields = string.Join(",", flexItemList);
                // Selects every flex column of every detail row that holds any of the ids in any
                // column; the matching to ids is done in memory below.
                strSqlCheck.AppendFormat("SELECT {0} FROM T_BD_FLEXITEMDETAILV WHERE ", fields);
                foreach (string flex in flexItemList) {
                    strSqlCheck.AppendFormat(" {0} in ({1}) OR", flex, strGroupId);
                }
                string strSqlGet = strSqlCheck.ToString().Substring(0, strSqlCheck.ToString().Length - 2);
                DynamicObjectCollection detailObjCol = DBUtils.ExecuteDynamicObject(context, strSqlGet, null, null, CommandType.Text, null);
                if (!ListUtils.IsEmpty<DynamicObject>(detailObjCol)) {
                    foreach (long id in groupIds) {
                        foreach (DynamicObject obj in detailObjCol) {
                            // The Contains checks stop scanning once an id has been recorded, so
                            // each id is added at most once.
                            if (result.Contains(id)) {
                                break;
                            }
                            foreach (string flex in flexItemList) {
                                if (result.Contains(id)) {
                                    break;
                                }
                                if (obj.DynamicObjectType.Properties.ContainsKey(flex) && (id == ObjectUtils.Object2Int64(obj[flex], 0L))) {
                                    result.Add(id);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the repair-number computation synchronously on the calling thread, passing the rule
        /// id as the schedule's parameters.
        /// </summary>
        public void UpdateRepairePool(Context ctx, string ruleId) {
            BillNoRepairComputeService service = new BillNoRepairComputeService();
            Schedule schedule = new Schedule();
            schedule.Parameters = ruleId;
            service.Run(ctx, schedule);
        }

        /// <summary>
        /// Returns the id of the main book found by the query below, or 0 when neither branch
        /// yields a row; with several rows the scalar read takes the first one returned.
        /// </summary>
        public long GetDefaultBookInfo(Context ctx, long orgId) {
            string strSql = string.Format(@"
                --优先认为传入的组织是核算组织，按默认核算体系+核算组织去找主账簿
                SELECT BOOK.FBOOKID
                  FROM T_ORG_ACCOUNTSYSTEM A
                 INNER JOIN T_BD_ACCOUNTBOOK BOOK
                    ON A.FACCTSYSTEMID = BOOK.FACCTSYSTEMID
                 WHERE A.FISDEFAULT = '1'
                   AND BOOK.FBOOKTYPE = '1'
                   AND BOOK.FACCOUNTORGID = @FORGID
                UNION ALL
                --去找默认核算体系下，传入组织作为下级组织的核算组织，然后按默认核算体系+核算组织去找主账簿
                SELECT BOOK.FBOOKID
                  FROM T_ORG_ACCOUNTSYSTEM A
                 INNER JOIN T_ORG_ACCTSYSENTRY B
                    ON A.FACCTSYSTEMID = B.FACCTSYSTEMID
                 INNER JOIN T_ORG_ACCTSYSDETAIL C
                    ON B.FENTRYID = C.FENTRYID
                 INNER JOIN T_BD_ACCOUNTBOOK BOOK
                    ON A.FACCTSYSTEMID = BOOK.FACCTSYSTEMID
                   AND B.FMAINORGID = BOOK.FACCOUNTORGID
                 WHERE A.FISDEFAULT = '1'
                   AND BOOK.FBOOKTYPE = '1'
                   AND C.FSUBORGID = @FORGID");
            return DBUtils.ExecuteScalar<long>(ctx, strSql, 0L, new SqlParam("@FORGID", KDDbType.Int64, orgId));
        }

        /// <summary>
        /// Checks, ignoring case, whether the form is in the list-query control exception table.
        /// The table is read once per database and the set is cached under the class's namespace.
        /// Later calls use the cached set, and nothing in this class refreshes it, so rows added to
        /// the table are not seen until that cache entry is cleared.
        /// </summary>
        public bool IsListQueryCtrlExcept(Context context, string formId) {
            ConcurrentDictionary<string, string> dict = new ConcurrentDictionary<string,string>(StringComparer.OrdinalIgnoreCase);
            var cacheKey = "ListQueryCtrlExceptCache";
            var cacheObj = CacheUtil.GetCache(context.DBId, GetType().Namespace, cacheKey);
            if (cacheObj != null) {
                dict = (ConcurrentDictionary<string,string>)cacheObj;
            } else {
                var sql = "SELECT FOBJECTID FROM T_BAS_LISTQUERYCTRLEXCEPT";
                using (IDataReader dr = DBUtils.ExecuteReader(context, sql)) {
                    while (dr.Read()) {
                        if (dr[0] != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr[0].ToString())) {
                            var objId = dr[0].ToString();
                            // AddOrUpdate keeps duplicate ids from the table harmless.
                            dict.AddOrUpdate(objId, objId, (key, value) => objId);
                        }
                    }
                    dr.Close();
                }
                CacheUtil.SetCache(context.DBId, GetType().Namespace, cacheKey, dict);
            }
            return dict.ContainsKey(formId);
        }

        /// <summary>
        /// The left join yields a NULL subsystem for console entries without a matching
        /// subfunction; those are skipped, and the HashSet removes duplicates.
        /// </summary>
        public HashSet<string> GetSubSysIdByObjectId(Context ctx, string formId) {
            HashSet<string> subSysIds = new HashSet<string>();
            string sql = "SELECT C.FSUBSYSTEMID FROM T_META_CONSOLEDETAIL L LEFT JOIN T_META_CONSOLESUBFUNC C ON L.FSUBFUNCID=C.FSUBFUNCID WHERE L.FOBJECTID=@FOBJECTID";
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FOBJECTID", KDDbType.AnsiString, formId))) {
                while (dr.Read()) {
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr[0])) {
                        subSysIds.Add(dr[0].ToString());
                    }
                }
            }
            return subSysIds;
        }

        /// <summary>
        /// Switches a base-data form to a shared single-type sequence and returns a code. 0:
        /// metadata missing, string key, model type not 400, or unsupported database. -3: schema
        /// type 1. -2: another object type uses the same head table. -1: an item-class list names
        /// this form. 1: the table is registered in T_BAS_SINGLETYPEBASE (if not already), its
        /// sequence checked, and the object type cache refreshed.
        /// </summary>
        public int ChangeBaseDataSeqType(Context ctx, string formId) {
            FormMetadata formMetadata = new MetaDataService().Load(ctx, formId, true) as FormMetadata;
            if (formMetadata == null) {
                return 0;
            }
            if (formMetadata.BusinessInfo.GetForm().PkFieldType == EnumPkFieldType.String) {
                return 0;
            }
            if (formMetadata.ModelTypeId != 400) {
                return 0;
            }
            if (formMetadata.BusinessInfo.Entrys[0].SchemaType == 1) {
                return -3;
            }
            string tableName = formMetadata.BusinessInfo.GetEntity(0).TableName;
            SqlParam param = new SqlParam("@TableName", KDDbType.AnsiString, tableName);
            SqlParam param2 = new SqlParam("@FID", KDDbType.AnsiString, formId);
            if (ctx.DatabaseType == DatabaseType.MS_SQL_Server) {
                // Reads the head table name from each object type's kernel XML and looks for
                // another object type (FID <> this form) using the same table.
                string sql = string.Format(@"/*dialect*/SELECT TOP 1  1 FROM (SELECT CONVERT(varchar(max),FKERNELXML.query('//HeadEntity/TableName/text()')) 'Item',fid FROM T_META_OBJECTTYPE) T_META_OBJECTTYPE_Temp  WHERE Item = @TableName and FID <> @FID");
                if (DBUtils.ExecuteScalar<int>(ctx, sql, 0, param, param2) > 0) {
                    return -2;
                }
            }
            else if ((ctx.DatabaseType == DatabaseType.Oracle) || (ctx.DatabaseType == DatabaseType.OceanBase) || (ctx.DatabaseType == DatabaseType.DM)) {
                string sql = string.Format(@"/*dialect*/SELECT 1 FROM (SELECT  EXTRACT(FKERNELXML,'//HeadEntity/TableName/text()').getstringval() AS Item,fid FROM t_meta_objecttype) WHERE Item = :TableName AND fid <> :FID AND rownum=1");
                SqlParam param3 = new SqlParam(":TableName", KDDbType.AnsiString, tableName);
                SqlParam param4 = new SqlParam(":FID", KDDbType.AnsiString, formId);
                if (DBUtils.ExecuteScalar<int>(ctx, sql, 0, param3, param4) > 0) {
                    return -2;
                }
            }
            // Commas on both sides give a whole-entry match: form BD_X matches the list ",A,BD_X,"
            // but not ",BD_XY,".
            SqlParam param5 = new SqlParam("@FID", KDDbType.AnsiString, "%," + formId + ",%");
            if (ctx.DatabaseType == DatabaseType.MS_SQL_Server) {
                string sql = string.Format(@"/*dialect*/SELECT TOP 1  1 FROM (SELECT ','+CONVERT(varchar(max),FKERNELXML.query('//ItemClassTypeField/ItemClassList/text()'))+',' 'Item' FROM T_META_OBJECTTYPE) T_META_OBJECTTYPE_Temp  WHERE Item LIKE @FID");
                if (DBUtils.ExecuteScalar<int>(ctx, sql, 0, param5) > 0) {
                    return -1;
                }
            }
            else if ((ctx.DatabaseType == DatabaseType.Oracle) || (ctx.DatabaseType == DatabaseType.OceanBase) || (ctx.DatabaseType == DatabaseType.DM)) {
                SqlParam param6 = new SqlParam(":FID", KDDbType.AnsiString, "%," + formId + ",%");
                string sql = string.Format(@"/*dialect*/SELECT 1 FROM (SELECT CONCAT(CONCAT(',',EXTRACT(FKERNELXML,'//ItemClassTypeField/ItemClassList/text()').getstringval()),',') AS Item,fid FROM t_meta_objecttype) WHERE item  LIKE :FID AND rownum=1");
                if (DBUtils.ExecuteScalar<int>(ctx, sql, 0, param6) > 0) {
                    return -1;
                }
            }
            else {
                return 0;
            }
            string existSql = "SELECT COUNT(1) FROM T_BAS_SINGLETYPEBASE WHERE FID=@TableName";
            // Registration happens only once per table; on later calls only the cache refresh
            // below runs.
            if (DBUtils.ExecuteScalar<int>(ctx, existSql, 0, param) == 0) {
                string insertSql = "INSERT INTO T_BAS_SINGLETYPEBASE(FID,FISSYSPRESET,FCREATORID,FCREATEDATE) VALUES(@FID,0,@FCREATORID,GETDATE())";
                List<SqlParam> listPars = new List<SqlParam> { new SqlParam("@FID", KDDbType.AnsiString, tableName), new SqlParam("@FCREATORID", KDDbType.Int64, ctx.UserId) };
                DBUtils.Execute(ctx, insertSql, listPars);
                SequenceReader seqReader = new SequenceReader(ctx);
                // The second argument is true for an int primary key and false for a long one.
                seqReader.VerifyAndCreateSequence(tableName, (formMetadata.BusinessInfo.GetForm().PkFieldType == EnumPkFieldType.Int));
            }
            FormDBUtils.UpdateObjectTypeCache(ctx, formMetadata);
            return 1;
        }
    }
}
