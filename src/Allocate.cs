/*
 * Copies base-data records from their creating organization to one or more destination
 * organizations, records where each copy came from, and can then submit and audit the copies.
 * GetAllocatedOfbs clones every source once per destination, and fills _allocateObjDic (clone to
 * source) and numberList, which the validator and the allocation-record builder read later. Excute
 * loads the creating organization's control policy and applies it to fields without a
 * non-modifiable constraint. The validator then rejects copies when no policy exists or when a
 * source is already allocated to that organization. ExecuteOperatinTransaction applies the policy
 * to the constrained fields, drafts the copies in bulk, writes header rows to
 * T_ORG_BASEDATAALLOCATEENTRY and points each copied entry row at its source row; AfterDoExecute
 * then runs the optional submit and audit.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.Organizations;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Operation service run over the clones from GetAllocatedOfbs; most of its fields are filled
    /// in one phase and read in a later one, so the phases must run in the order the base service
    /// calls them.
    /// </summary>
    class Allocate : AbstractOprerationService
    {
        /// <summary>
        /// Property read from organization objects to get the display name used in validation
        /// messages; the nested validator reads it too.
        /// </summary>
        private const string orgNameKey = "Name";

        /// <summary>
        /// Loads every property key whose constraint row has FISCANMODIFY '0' for this form's id,
        /// and also for the inherited type when inheritType is not None, into hsCtrlPropertys with
        /// its control type.
        /// </summary>
        public Allocate(Context ctx, Kingdee.BOS.Core.InheritType inheritType, AllocateParameter allocateParameter)
            : base(ctx)
        {
            this.AllocateParameter = allocateParameter;
            hsCtrlPropertys.Clear();

            string sqlInheritType = string.Empty;

            // The inherited type goes into the SQL as the enum member's name, so the extra OR
            // clause matches rows whose FBASEDATATYPEID holds that name, e.g. " OR FBASEDATATYPEID
            // = 'X'" for a member named X.
            if (inheritType != InheritType.None)
            {
                sqlInheritType = string.Format(" OR FBASEDATATYPEID = '{0}'", inheritType.ToString());
            }

            string sqlFormat = string.Format(
@"select FPROPERTYKEY, FCONTROLTYPEID from {0} 
where FISCANMODIFY = '0' AND ( FBASEDATATYPEID=@FBASEDATATYPEID {1} ) ", "T_ORG_BDCTRLPROPCONSTRAIN", sqlInheritType);
            // The form id is bound as a parameter, while the table name and the inherited-type
            // clause are built into the SQL text.
            SqlParam param = new SqlParam("@FBASEDATATYPEID", KDDbType.String, this.AllocateParameter.BusinessInfo.GetForm().Id);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sqlFormat, param))
            {
                while (reader.Read())
                {
                    string FPROPERTYKEY = DBReaderUtils.GetValue<string>(reader, "FPROPERTYKEY");
                    // When the same key comes back from both the form's rows and the inherited
                    // type's rows, the first row read keeps its control type and the later ones
                    // are ignored.
                    if (!hsCtrlPropertys.ContainsKey(FPROPERTYKEY))
                        hsCtrlPropertys.Add
                            (FPROPERTYKEY, DBReaderUtils.GetValue<int>(reader, "FCONTROLTYPEID"));
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Shared helper that applies field values and clears fields; AjustEntitisFast gives it the
        /// context, metadata and allocation table name, and SetOperateResult reads its
        /// UnAllocatedInfo afterwards.
        /// </summary>
        private ValueSetter valueSetter = new ValueSetter();

        /// <summary>
        /// Lookup table built once in Excute from all data entities and reused by both policy
        /// passes, so the transaction pass does not query it again.
        /// </summary>
        private DataTable _tbAllocateCollection = new DataTable();

        /// <summary>
        /// Number of the source record, added once per clone, so a source sent to three
        /// organizations appears three times; handed to the validator in AddValidators.
        /// </summary>
        private List<string> numberList = new List<string>();

        /// <summary>
        /// Maps each clone to the source record it was copied from; GenAllocateInfo and the
        /// validator both index it with clones and expect every clone to be present.
        /// </summary>
        private Dictionary<DynamicObject, DynamicObject> _allocateObjDic = new Dictionary<DynamicObject, DynamicObject>();

        /// <summary>
        /// Property key to control type for properties that cannot be modified; this type overrides
        /// the policy row's type and decides which of the two adjustment passes handles the field.
        /// </summary>
        private Dictionary<string, int> hsCtrlPropertys = new Dictionary<string, int>();

        private AllocateParameter AllocateParameter { set; get; }
        /// <summary>
        /// Control-policy rows per use-organization id for the creating organization and this form;
        /// null means no policy was found, and Excute then skips the first adjustment pass.
        /// </summary>
        private Dictionary<long, DynamicObjectCollection> basedataControl;

        /// <summary>
        /// Created on first use from the first adjusted object's type and then reused as the source
        /// of empty values for cleared fields.
        /// </summary>
        private DynamicObject emtryDynamicObject;



        // 自动提交和审核成功的数据列表
        private IEnumerable<DynamicObject> successEntitys;

        /// <summary>
        /// Reference object written to the use-organization property of every clone; it is the same
        /// object for all destinations, while the id property carries each destination's own id.
        /// </summary>
        public DynamicObject OrgObj { private get; set; }
        /// <summary>
        /// Passed to the value setter and to the validator, which queries this table for earlier
        /// allocations of the same sources.
        /// </summary>
        public string AllocateTableName { get; set; }
        private List<string> _entryAllocationSqls = new List<string>();

        private OrganizationService orgService = new OrganizationService();

        /// <summary>
        /// Header-level allocation records built by GenAllocateInfo; only these are inserted into
        /// T_ORG_BASEDATAALLOCATEENTRY.
        /// </summary>
        private List<AllocateInfo> lstAllocateInfo = new List<AllocateInfo>();
        /// <summary>
        /// Entry-level allocation records grouped by entry table name; they drive the master-id
        /// updates on those tables.
        /// </summary>
        private Dictionary<string, List<AllocateInfo>> lstEntryAllocateInfo = new Dictionary<string, List<AllocateInfo>>();

        /// <summary>
        /// Runs before the base operation so the clones already hold policy-adjusted values when
        /// validation and the transaction see them; the pass with isModified true handles only
        /// fields without a non-modifiable constraint.
        /// </summary>
        public override IOperationResult Excute(DynamicObject[] dataEntities)
        {
            basedataControl = this.orgService.GetBaseDataControlPolicyDObj(base.Context, this.AllocateParameter.CreateOrgId,
                BusinessInfo.GetForm().Id);

            // Built even when no policy was found, because ExecuteOperatinTransaction passes the
            // same table to its own adjustment pass.
            _tbAllocateCollection = this.GetAllocateCollection(dataEntities);

            if (basedataControl != null)
            {
                this.AjustEntitisFast(dataEntities, true, _tbAllocateCollection);
            }

            return base.Excute(dataEntities);
        }

        /// <summary>
        /// Produces one clone per source record per destination organization, with destinations
        /// outer and sources inner; for two sources and three destinations it returns six clones,
        /// keyed "1" to "6" in that order.
        /// </summary>
        public List<DynamicObject> GetAllocatedOfbs(DynamicObject[] objs)
        {
            var objsAllocated = new List<DynamicObject>();
            int cloneIndex = 0;
            SequenceReader sequence = new SequenceReader(this.Context);
            int length = objs.Length;
            DynamicProperty key = this.BusinessInfo.GetDynamicObjectType().PrimaryKey;
            string numberPropertyName = this.BusinessInfo.GetField(this.BusinessInfo.GetForm().NumberFieldKey).PropertyName;
            string useOrgPropertyName = string.Empty;
            // Forms without a use-organization field get clones whose organization is left as
            // copied, since the assignment below is skipped for an empty property name.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.BusinessInfo.GetForm().UseOrgFieldKey))
            {
                useOrgPropertyName = this.BusinessInfo.GetField(this.BusinessInfo.GetForm().UseOrgFieldKey).PropertyName;
            }
            BusinessDataReader rdhandle = new BusinessDataReader(this.Ctx);

            // 可能分配至多个组织
            var destOrgMap = new Dictionary<long, string>();
            // A destination id of 0 means several destinations: DestOrgName is then a JSON object
            // whose keys are organization ids, e.g. {"100":"A","200":"B"} gives destinations 100
            // and 200 with those names.
            if (AllocateParameter.DestOrgId == 0)
            {
                JSONObject jsonObject = JSONObject.Parse(AllocateParameter.DestOrgName);
                foreach (var keyvalue in jsonObject)
                {
                    destOrgMap[Convert.ToInt64(keyvalue.Key)] = keyvalue.Value as string;
                }
            }
            else
            {
                destOrgMap[AllocateParameter.DestOrgId] = this.AllocateParameter.DestOrgName;
            }

            int intDestOrgCount = destOrgMap.Count;

            var seqNumberList = new List<string>();
            // One temporary key per clone, as strings starting from "1"; the count is sources
            // times destinations, so cloneIndex never runs past the list.
            for (int i1 = 0; i1 < length * intDestOrgCount; i1++)
            {
                seqNumberList.Add((i1 + 1).ToString());
            }

            foreach (long nDestOrgId in destOrgMap.Keys)
            {
                foreach (DynamicObject obj in objs)
                {
                    numberList.Add(obj[numberPropertyName].ToString());
                    // The clone, not the source, is changed from here on; the source stays in the
                    // dictionary for later lookups of its id and entry rows.
                    DynamicObject objAlloated = (DynamicObject)OrmUtils.Clone(obj, false, true);
                    _allocateObjDic.Add(objAlloated, obj);
                    if (useOrgPropertyName != string.Empty)
                    {
                        // Both the id property and the reference property are set, because later
                        // code reads the id through the "_Id" property while the reference holds
                        // OrgObj.
                        objAlloated[useOrgPropertyName + "_Id"] = nDestOrgId;
                        objAlloated[useOrgPropertyName] = this.OrgObj;
                    }
                    // Temporary key that tells the clones apart; ExecuteOperatinTransaction resets
                    // every key to the property default before drafting.
                    objAlloated[key] = seqNumberList[cloneIndex++];
                    objsAllocated.Add(objAlloated);
                }
            }

            return objsAllocated;
        }

        /// <summary>
        /// Adds one successful result per object, with the destination organization name in its
        /// message; any fields the value setter could not allocate for that object are appended as
        /// a warning joined with ";".
        /// </summary>
        protected override void SetOperateResult(DynamicObject[] objs)
        {
            DynamicProperty numberPN =
                this.BusinessInfo.GetField(this.BusinessInfo.GetForm().NumberFieldKey).DynamicProperty;
            string useOrgPN = this.BusinessInfo.GetField(this.BusinessInfo.GetForm().UseOrgFieldKey).PropertyName;
            string formName = (string)this.BusinessInfo.GetForm().Name;
            foreach (DynamicObject obj in objs)
            {
                string autoAllocateResult = string.Empty;
                List<string> failList;
                if (valueSetter.UnAllocatedInfo.TryGetValue(obj, out failList))
                {
                    autoAllocateResult = ResManager.LoadKDString("请注意：{0}。", "002002030025402", SubSystemType.BOS,
                        string.Join(";", failList));
                }
                OperateResult item = new OperateResult();
                object v = obj["Id"];
                // A null Id becomes an empty key, and that key is also used to find the entity's
                // index in MapSuccessDataEnityIndex when that map exists.
                item.PKValue = v == null ? "" : v.ToString();
                item.RowIndex = 0;
                if (OperationResult.MapSuccessDataEnityIndex != null && OperationResult.MapSuccessDataEnityIndex.ContainsKey(item.PKValue))
                {
                    item.DataEntityIndex = OperationResult.MapSuccessDataEnityIndex[item.PKValue];
                }
                // Name and Number both hold the record's number, so the result row shows the
                // number twice rather than a separate name.
                item.Name = obj[numberPN].ToString();
                item.Number = obj[numberPN].ToString();
                item.SuccessStatus = true;
                item.MessageType = Kingdee.BOS.Core.DynamicForm.MessageType.Normal;
                item.Message = string.Format(ResManager.LoadKDString("成功把编码为“{1}”的{2}分配到组织“{0}”！", "002002030007987", SubSystemType.BOS), this.GetUseOrgName(obj, AllocateParameter), obj[numberPN].ToString(), formName) + autoAllocateResult;
                OperationResult.OperateResult.Add(item);
            }
        }

        /// <summary>
        /// With a single destination the given name is returned; otherwise the object's
        /// use-organization id is looked up in the JSON map, e.g. id 100 in {"100":"A"} gives "A",
        /// and any missing field, id or key gives an empty string.
        /// </summary>
        private string GetUseOrgName(DynamicObject dObj, AllocateParameter param)
        {
            if (param.DestOrgId > 0)
            {
                return param.DestOrgName;
            }
            string useOrgKey = this.BusinessInfo.GetForm().UseOrgFieldKey;
            if (string.IsNullOrWhiteSpace(useOrgKey))
            {
                return "";
            }
            OrgField useOrg = this.BusinessInfo.GetField(useOrgKey) as OrgField;
            if (useOrg == null || useOrg.RefIDDynamicProperty == null)
            {
                return "";
            }
            object orgId = useOrg.RefIDDynamicProperty.GetValue(dObj);
            if (orgId == null)
            {
                return "";
            }
            JSONObject jsonObject = JSONObject.Parse(param.DestOrgName);
            if (!jsonObject.ContainsKey(orgId.ToString()))
            {
                return "";
            }
            return jsonObject[orgId.ToString()] as string;
        }

        /// <summary>
        /// Applies the constrained fields, drafts the clones, and writes the allocation trail; all
        /// later steps use only the entities the draft reported as saved.
        /// </summary>
        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            // The pass with isModified false handles only fields that do have a non-modifiable
            // constraint, complementing the pass run in Excute.
            AjustEntitisFast(objs, false, _tbAllocateCollection);

            #region 根据暂存返回的结果，进行保存和分配，以加快保存速度

            //用户主键不可能为空。
            DynamicProperty dp = this.BusinessInfo.GetDynamicObjectType().PrimaryKey;

            // Clears the temporary keys "1", "2", ... assigned in GetAllocatedOfbs by setting each
            // one back to the property's default value before drafting.
            foreach (DynamicObject bo in objs)
            {
                dp.SetValue(bo, dp.DefaultValue);
            }

            Kingdee.BOS.Contracts.IDraftService draftService = ServiceHelper.GetService<Kingdee.BOS.Contracts.IDraftService>();
            var option = OperateOption.Create();
            // Both variables are read by the draft service; this method only passes them through
            // the option.
            option.SetVariableValue("BulkCopy", true);
            option.SetVariableValue("AllocateSave", true);
            IOperationResult result = draftService.Draft(base.Context, this.BusinessInfo, objs, option);

            Logger.Info("基础资料分配", "暂存完成", true);

            // 判断暂存结果
            if (!result.IsSuccess)
            {
                // Failures are merged into this operation's result, but processing continues so
                // that the entities that did save still get allocation records.
                OperationResultExt.MergeResult(OperationResult, result);
            }

            // Nothing saved means no records are written and successEntitys stays null, which
            // makes the automatic submit and audit return early.
            if (ListUtils.IsEmpty(result.SuccessDataEnity))
            {
                return;
            }

            // Column order must match the DataTable built by CreateDataTable, because the bulk
            // insert maps the table's rows to these parameters.
            string strInsertSql = " insert into T_ORG_BASEDATAALLOCATEENTRY (FENTRYID, FFORMID, FTABLENAME, FHEADSOURCEID, FSOURCEID, FDESTID, FSOURCEORGID, FDESTORGID, FALLOCATORID, FALLOCATEDATE)\r\n            values (@FENTRYID, @FFORMID, @FTABLENAME, @FHEADSOURCEID,  @FSOURCEID, @FDESTID, @FSOURCEORGID, @FDESTORGID, @FALLOCATORID, @FALLOCATEDATE)";
            DataTable tbDataCollection = this.CreateDataTable();
            {
                // Each saved entity is looked up in _allocateObjDic, so the draft's success list
                // must hold the clone objects registered in GetAllocatedOfbs.
                GenAllocateInfo(result.SuccessDataEnity);
                foreach (var info in lstAllocateInfo)
                {
                    this.CreateEntryNewRow(tbDataCollection, info);
                }

                //适应三个多数据库
                DBUtils.BulkInserts(base.Context, strInsertSql, string.Empty, tbDataCollection);
                // For every copied entry row, the master-id column is set to the id of its source
                // entry row, matched on the new row's primary key; e.g. source entry 55 copied as
                // 901 sets row 901's master id to 55.
                string masterIdFN = this.BusinessInfo.GetForm().MasterPKFieldName;
                bool masterIdTypeIsString = this.BusinessInfo.GetForm().PkFieldType == EnumPkFieldType.String;
                foreach (Entity ent in this.BusinessInfo.Entrys)
                {
                    // Header and sub-header entities are skipped, and so are document-schema
                    // entries, since their rows are not updated by table here.
                    if (!(ent is SubHeadEntity) && !(ent is HeadEntity))
                    {
                        DataSourceSchemaType schemaType = (DataSourceSchemaType)ent.SchemaType;
                        if (schemaType != DataSourceSchemaType.Document)
                        {
                            string entryIdFN = ent.EntryPkFieldName;
                            bool entryIdTypeIsString = ent.PkFieldType == typeof(string);
                            string strEntryTableName = ent.TableName;
                            List<AllocateInfo> lstAllocateInfoEntry;
                            // Only tables that both have a name and got entry records in
                            // GenAllocateInfo are updated.
                            if (!string.IsNullOrWhiteSpace(ent.TableName) && lstEntryAllocateInfo.TryGetValue(ent.TableName, out lstAllocateInfoEntry))
                            {
                                DataTable identifyTable = new DataTable(strEntryTableName);
                                BatchSqlParam updateParam = new BatchSqlParam(strEntryTableName, identifyTable);
                                updateParam.AddSetExpression(masterIdFN, masterIdTypeIsString ? KDDbType.String : KDDbType.Int64, masterIdFN);
                                updateParam.AddWhereExpression(entryIdFN, entryIdTypeIsString ? KDDbType.String : KDDbType.Int64, entryIdFN);

                                // Column types follow the key types read above, string or Int64,
                                // so the batch parameters and the DataTable columns agree.
                                identifyTable.Columns.Add(new DataColumn(masterIdFN, masterIdTypeIsString ? typeof(string) : typeof(long)));
                                identifyTable.Columns.Add(new DataColumn(entryIdFN, entryIdTypeIsString ? typeof(string) : typeof(long)));

                                foreach (var info in lstAllocateInfoEntry)
                                {
                                    var row = identifyTable.NewRow();

                                    row[masterIdFN] = info.SourceId;
                                    row[entryIdFN] = info.DestId;

                                    identifyTable.Rows.Add(row);
                                }

                                // The update is skipped when the entry table had records listed
                                // but no rows, e.g. a source whose entry collection was empty.
                                if (identifyTable.Rows.Count > 0)
                                    DBUtils.BatchUpdate(base.Context, updateParam);
                            }
                        }
                    }
                }
                // Kept for AfterDoExecute, which submits and audits exactly these saved entities.
                this.successEntitys = result.SuccessDataEnity;
            }
            #endregion
        }

        /// <summary>
        /// 基础资料分配成功后，可能需要自动提交和审核
        /// </summary>
        /// <param name="objs"></param>
        protected override void AfterDoExecute(DynamicObject[] objs)
        {
            // Submit and audit run before the base post-processing, so their validation errors are
            // already merged into OperationResult by then.
            this.AutoSubmitAndAudit();
            base.AfterDoExecute(objs);
        }

        /// <summary>
        /// 根据操作参数，自动提交和审核
        /// </summary>
        private void AutoSubmitAndAudit()
        {
            // 是否有提交和审核的权限
            if (!this.AllocateParameter.AutoSubmitAndAudit)
                return;

            // Null when the transaction returned early or saved nothing, in which case there is
            // nothing to submit.
            if (this.successEntitys == null)
                return;

            var pkIds = this.successEntitys.Select(entity => entity["Id"]).ToArray();

            if (pkIds == null || pkIds.Length == 0)
                return;

            // 提交成功的操作
            var srvFactory = ServiceFactory.GetSubmitService(base.Context);
            // Submits by primary key, so the service reloads the records rather than using the
            // objects in memory.
            IOperationResult submitResult = srvFactory.Submit(base.Context, this.BusinessInfo, pkIds.ToArray(), FormOperationEnum.Submit.ToString());
            Logger.Info("基础资料分配", "自动提交完成", true);

            // 将校验错误放置到一起
            if (submitResult.ValidationErrors != null)
            {
                // The result's error list may not exist yet, so it is created before the submit
                // errors are appended to it.
                if (OperationResult.ValidationErrors == null)
                    OperationResult.ValidationErrors = new List<ValidationErrorInfo>();

                foreach (var valueError in submitResult.ValidationErrors)
                {
                    OperationResult.ValidationErrors.Add(valueError);
                }
            }

            // Replaces the operation's success list with the submitted entities, so entities that
            // saved but failed to submit no longer appear as successful.
            OperationResult.SuccessDataEnity = submitResult.SuccessDataEnity;

            // Only entities that were submitted successfully go on to the audit.
            if (ListUtils.IsEmpty(submitResult.SuccessDataEnity))
            {
                return;
            }

            // 审核成功的操作
            var statusService = ServiceFactory.GetSetStatusService(base.Context);
            // 使用传参的方式，
            List<KeyValuePair<object, object>> pkValues = new List<KeyValuePair<object, object>>();

            var successList = submitResult.SuccessDataEnity.ToList();
            for (int i = 0; i < successList.Count; i++)
            {
                DynamicObject obj = successList[i];
                object pkValue = obj["Id"];
                // Each key is paired with an empty second value, as the status service expects key
                // pairs here.
                pkValues.Add(new KeyValuePair<object, object>(pkValue, ""));
            }

            var param = new List<object>
                                  {
                                      "1",//不管是否对方是否开启审核流，都使用审核操作，按照先提交再进行审核的操作来进行
                                      ""
                                  };
            // The audit result's own success list is not copied back, so OperationResult keeps the
            // submit successes; only its validation errors are merged below.
            var auditResult = statusService.SetBillStatus(base.Context, BusinessInfo, pkValues, param, FormOperationEnum.Audit.ToString());

            Logger.Info("基础资料分配", "自动审核完成", true);
            if (auditResult.ValidationErrors != null)
            {
                if (OperationResult.ValidationErrors == null)
                    OperationResult.ValidationErrors = new List<ValidationErrorInfo>();

                foreach (var valueError in auditResult.ValidationErrors)
                {
                    OperationResult.ValidationErrors.Add(valueError);
                }
            }
        }

        /// <summary>
        /// Table shape for the bulk insert: ids stored as strings, organization and allocator ids
        /// as longs, and the date as DateTime, in the same order as the insert statement's columns.
        /// </summary>
        private DataTable CreateDataTable()
        {
            DataTable dt = new DataTable("T_ORG_BASEDATAALLOCATEENTRY");
            dt.Columns.AddRange(new DataColumn[] { CreateDataColumn("FENTRYID", typeof(string)),
                 CreateDataColumn("FFORMID", typeof(string)), CreateDataColumn("FTABLENAME", typeof(string)),
             CreateDataColumn("FHEADSOURCEID", typeof(string)), CreateDataColumn("FSOURCEID", typeof(string)),
             CreateDataColumn("FDESTID", typeof(string)), CreateDataColumn("FSOURCEORGID", typeof(long)),
             CreateDataColumn("FDESTORGID", typeof(long)), CreateDataColumn("FALLOCATORID", typeof(long)),
             CreateDataColumn("FALLOCATEDATE", typeof(DateTime))
             });
            return dt;
        }

        /// <summary>
        /// Builds a four-column table named after an entry table, matching the columns
        /// CreateEntryRow fills.
        /// </summary>
        private DataTable CreateEntryDT(string entryTable)
        {
            DataTable dtFuncEntry = new DataTable(entryTable);
            dtFuncEntry.Columns.AddRange(new DataColumn[] { CreateDataColumn("FENTRYID", typeof(string)),
            CreateDataColumn("FPKID", typeof(string)), CreateDataColumn("FSOURCEID", typeof(string)),
            CreateDataColumn("FDESTID", typeof(string))});
            return dtFuncEntry;
        }

        /// <summary>
        /// Puts the head source id in FENTRYID and the record's own generated id in FPKID, a
        /// different mapping from CreateEntryNewRow, where FENTRYID holds the generated id.
        /// </summary>
        private void CreateEntryRow(DataTable dtFuncEntry, AllocateInfo info)
        {
            DataRow row = dtFuncEntry.NewRow();
            row.BeginEdit();
            row["FENTRYID"] = info.HeadSourceId;
            row["FPKID"] = info.EntryId;
            row["FSOURCEID"] = info.SourceId;
            row["FDESTID"] = info.DestId;
            row.EndEdit();
            dtFuncEntry.Rows.Add(row);
        }

        private DataColumn CreateDataColumn(string strColumnName, Type type)
        {
            // 创建数据列，并设置数据类型
            DataColumn column = new DataColumn(strColumnName, type);
            return column;
        }

        /// <summary>
        /// Copies one allocation record into a row of the table from CreateDataTable; the date
        /// column gets the timestamp as text through ToString.
        /// </summary>
        public void CreateEntryNewRow(DataTable dtFuncEntry, AllocateInfo info)
        {
            DataRow row = dtFuncEntry.NewRow();
            row.BeginEdit();
            row["FENTRYID"] = info.EntryId;
            row["FFORMID"] = info.FormId;
            row["FTABLENAME"] = info.TableName;
            row["FHEADSOURCEID"] = info.HeadSourceId;
            row["FSOURCEID"] = info.SourceId;
            row["FDESTID"] = info.DestId;
            row["FSOURCEORGID"] = info.SourceOrgId;
            row["FDESTORGID"] = info.DestOrgId;
            row["FALLOCATORID"] = info.AllocatorId;
            row["FALLOCATEDATE"] = info.AllocateDate.ToString();
            row.EndEdit();
            dtFuncEntry.Rows.Add(row);
        }

        /// <summary>
        /// Applies the policy rows of each entity's use organization; entities whose organization
        /// has no rows in basedataControl are left unchanged, and basedataControl must not be null
        /// here.
        /// </summary>
        private void AjustEntitis(IEnumerable<DynamicObject> dataEntities, bool isModified)
        {
            OrgField use = this.BusinessInfo.GetField(this.BusinessInfo.GetForm().UseOrgFieldKey) as OrgField;
            DynamicObjectCollection ctrlPropertys;
            foreach (DynamicObject entity in dataEntities)
            {
                long useOrgId = Convert.ToInt64(use.RefIDDynamicProperty.GetValue(entity));
                if (basedataControl.TryGetValue(useOrgId, out ctrlPropertys))
                {
                    this.AdjDataAccToBDCPolicy(entity, ctrlPropertys, base.Context, this.BusinessInfo, isModified);
                }
            }
        }

        /// <summary>
        /// Configures the shared value setter before adjusting, because the Fast lookup and
        /// item-class handlers rely on its context, metadata and table name.
        /// </summary>
        private void AjustEntitisFast(IEnumerable<DynamicObject> dataEntities, bool isModified, DataTable tbAllocateCollection)
        {
            valueSetter.AllocateTableName = AllocateTableName;
            valueSetter.CTX = base.Context;
            valueSetter.BusinessInfomation = this.BusinessInfo;

            OrgField use = this.BusinessInfo.GetField(this.BusinessInfo.GetForm().UseOrgFieldKey) as OrgField;
            DynamicObjectCollection ctrlPropertys;
            foreach (DynamicObject entity in dataEntities)
            {
                // The use-organization id is read through the field's id property and converted to
                // long; this id selects the policy rows for the entity.
                long useOrgId = Convert.ToInt64(use.RefIDDynamicProperty.GetValue(entity));
                if (basedataControl.TryGetValue(useOrgId, out ctrlPropertys))
                {
                    this.AdjDataAccToBDCPolicyFast(entity, ctrlPropertys, base.Context, this.BusinessInfo, isModified, tbAllocateCollection);
                }
            }
        }

        /// <summary>
        /// Gathers every organization-separated lookup field and every item-class field with an
        /// organization key, without regard to policy, so the one table covers whatever either
        /// adjustment pass may need.
        /// </summary>
        private DataTable GetAllocateCollection(IEnumerable<DynamicObject> dataEntities)
        {
            Field useOrgField = this.BusinessInfo.GetField(this.BusinessInfo.GetForm().UseOrgFieldKey);
            List<ILookUpField> requiredOrgFields = this.GetLookUpFields(this.BusinessInfo);
            List<ItemClassField> itemClassFields = this.GetItemClassFields(this.BusinessInfo).ToList<ItemClassField>();
            requiredOrgFields = requiredOrgFields.Concat(itemClassFields).ToList();

            // One call covers all entities, so later per-entity work reads from this table instead
            // of querying per field.
            DataTable allocationOrgs = valueSetter.GetAllocateCollectionAll(requiredOrgFields, dataEntities.ToList(), base.Context);

            return allocationOrgs;
        }

        /// <summary>
        /// Asks the value setter to repair each named entry table whose schema type is 0, skipping
        /// header and sub-header entities.
        /// </summary>
        public void CreateMasterIdField(Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo, Kingdee.BOS.Context ctx)
        {
            foreach (Entity ent in businessInfo.Entrys)
            {
                if (!(ent is SubHeadEntity) && !(ent is HeadEntity))
                {
                    string strEntryTableName = ent.TableName;
                    if (!string.IsNullOrWhiteSpace(strEntryTableName) && ent.SchemaType == 0)
                    {
                        valueSetter.RepairEntryTable(strEntryTableName, businessInfo, ctx);
                    }
                }
            }
        }

        /// <summary>
        /// For every saved clone, builds one header record plus one record per entry or sub-entry
        /// row, and links each entry record to its header record's generated id.
        /// </summary>
        private void GenAllocateInfo(IEnumerable<DynamicObject> objs)
        {
            // The "_Id" properties hold the organization ids as longs, which GetAllocateInfo casts
            // directly.
            string strUseOrgFieldKey = string.Format("{0}_Id", this.BusinessInfo.GetField(this.BusinessInfo.GetForm().UseOrgFieldKey).PropertyName);
            string strCreateOrgFieldKey = string.Format("{0}_Id", this.BusinessInfo.GetField(this.BusinessInfo.GetForm().CreateOrgFieldKey).PropertyName);
            // One timestamp is shared by every record of this allocation, so all rows of one run
            // carry the same date.
            DateTime now = DateTime.Now;

            foreach (DynamicObject obj in objs)
            {
                // Throws if the entity is not a clone registered in GetAllocatedOfbs, because the
                // dictionary indexer is used without a check.
                DynamicObject sourceObj = _allocateObjDic[obj];

                // For the header the new object and the source are passed in both positions, so
                // its DestId and SourceId are the new and source header ids.
                var headInfo = GetAllocateInfo(obj, sourceObj, obj, sourceObj, this.BusinessInfo.RootTable.Entity
                                , now, strUseOrgFieldKey, strCreateOrgFieldKey);
                lstAllocateInfo.Add(headInfo);

                foreach (Entity entity in this.BusinessInfo.Entrys)
                {
                    if (string.IsNullOrWhiteSpace(entity.TableName))
                        continue;
                    var lst = GenEntityAllocateInfo(obj, sourceObj, entity
                                , now, strUseOrgFieldKey, strCreateOrgFieldKey);
                    foreach (var item in lst)
                    {
                        // Overwrites the source-header id set in GetAllocateInfo with the header
                        // record's generated id, tying entry records to that header record.
                        item.HeadSourceId = headInfo.EntryId;
                    }
                    List<AllocateInfo> lstAllocate;
                    // Each table name gets its own list, created on first use and shared by every
                    // saved clone.
                    if (!lstEntryAllocateInfo.TryGetValue(entity.TableName, out lstAllocate))
                    {
                        lstAllocate = new List<AllocateInfo>();
                        lstEntryAllocateInfo[entity.TableName] = lstAllocate;
                    }
                    lstAllocate.AddRange(lst);
                }
            }
        }

        /// <summary>
        /// Pairs each row of the new object with the source row at the same position, so clone and
        /// source collections must have the same length and order; e.g. the clone's second entry
        /// row is paired with the source's second row.
        /// </summary>
        private List<AllocateInfo> GenEntityAllocateInfo(DynamicObject obj, DynamicObject sourceObj, Entity entity
                                , DateTime now,
                                string strUseOrgFieldKey, string strCreateOrgFieldKey)
        {
            List<AllocateInfo> lstAllocateInfo = new List<AllocateInfo>();

            // Only sub-entries one level below a normal entry are handled; a sub-entry whose
            // parent is itself a sub-entry yields no records.
            if (entity is SubEntryEntity)
            {
                Entity parentEntity = (entity as SubEntryEntity).ParentEntity;
                if (parentEntity is SubEntryEntity)
                {
                    return lstAllocateInfo;
                }
                DynamicObjectCollection objCollection = obj[parentEntity.EntryName] as DynamicObjectCollection;
                DynamicObjectCollection sourceObjCollection = sourceObj[parentEntity.EntryName] as DynamicObjectCollection;
                foreach (DynamicObject o in objCollection)
                {
                    DynamicObjectCollection objentrycollect = o[entity.EntryName] as DynamicObjectCollection;
                    // The source parent row is found by the clone parent row's position, then the
                    // child collections are paired the same way.
                    DynamicObjectCollection sourceObjentrycollect = sourceObjCollection[objCollection.IndexOf(o)][entity.EntryName] as DynamicObjectCollection;
                    foreach (DynamicObject son in objentrycollect)
                    {
                        lstAllocateInfo.Add(GetAllocateInfo(obj, sourceObj, son, sourceObjentrycollect[objentrycollect.IndexOf(son)], entity
                                , now, strUseOrgFieldKey, strCreateOrgFieldKey));
                    }
                }
            }
            else if (entity is EntryEntity)
            {
                DynamicObjectCollection objCollection = obj[entity.EntryName] as DynamicObjectCollection;
                DynamicObjectCollection sourceObjCollection = sourceObj[entity.EntryName] as DynamicObjectCollection;
                foreach (DynamicObject o in objCollection)
                {
                    lstAllocateInfo.Add(GetAllocateInfo(obj, sourceObj, o, sourceObjCollection[objCollection.IndexOf(o)], entity
                                , now, strUseOrgFieldKey, strCreateOrgFieldKey));
                }
            }
            return lstAllocateInfo;
        }

        /// <summary>
        /// Builds one allocation record: a new sequential GUID without hyphens as its id, the new
        /// row's id as DestId and the source row's id as SourceId, which becomes "" when the source
        /// row has no id.
        /// </summary>
        private AllocateInfo GetAllocateInfo(DynamicObject obj, DynamicObject sourceHeadObj, DynamicObject curObj, DynamicObject sourceObj, Entity entity
                                , DateTime now,
                                string strUseOrgFieldKey, string strCreateOrgFieldKey)
        {
            AllocateInfo info = new AllocateInfo();

            info.EntryId = SequentialGuid.NewGuid().ToString().Replace("-", "");
            // An allocating user id of 0 falls back to the user running the operation.
            info.AllocatorId = AllocateParameter.AllocateUserId == 0 ? this.Context.UserId : AllocateParameter.AllocateUserId;
            info.FormId = this.BusinessInfo.GetForm().Id;
            info.TableName = entity.TableName;
            info.HeadSourceId = sourceHeadObj["Id"].ToString();
            info.AllocateDate = now;
            info.DestId = curObj["Id"].ToString();
            // Both organization ids come from the new header object, not from the row: the
            // destination is its use organization, the source its creating organization.
            info.DestOrgId = (long)obj[strUseOrgFieldKey];

            info.SourceId = sourceObj["Id"] == null ? "" : sourceObj["Id"].ToString();
            info.SourceOrgId = (long)obj[strCreateOrgFieldKey];
            return info;
        }

        /// <summary>
        /// The validator receives the clone map and number list as they are now, so
        /// GetAllocatedOfbs must have filled them before validators are added.
        /// </summary>
        protected override void AddValidators(List<AbstractValidator> validators)
        {
            base.AddValidators(validators);
            AllocateValidator validator = new AllocateValidator();
            // Errors are attached to the first entity in the form's entity list.
            validator.EntityKey = this.BusinessInfo.Entrys[0].Key;
            validator.LoadAllocateInfo(base.Context, this.AllocateTableName, this.BusinessInfo, this.AllocateParameter, _allocateObjDic, this.numberList);
            validators.Add(validator);
        }

        /// <summary>
        /// Decides a control type per field and acts on it: 1 by default, the policy row's type
        /// when present, the non-modifiable constraint's type when present; with isModified true
        /// only unconstrained fields are handled, with false only constrained ones.
        /// </summary>
        private void AdjDataAccToBDCPolicy(DynamicObject obj, DynamicObjectCollection basedataOrgEntry, Context ctx, BusinessInfo info, bool isModified)
        {
            // Created once and then reused for every object, so all adjusted objects must share
            // the first object's type.
            if (emtryDynamicObject == null)
                emtryDynamicObject = new DynamicObject(obj.DynamicObjectType);

            List<ILookUpField> lookupFields = new List<ILookUpField>();
            List<ItemClassField> itemClassFields = new List<ItemClassField>();
            List<IRelatedFlexGroupField> flexFields = new List<IRelatedFlexGroupField>();


            valueSetter.AllocateTableName = AllocateTableName;
            valueSetter.CTX = base.Context;
            valueSetter.BusinessInfomation = this.BusinessInfo;

            Form form = info.GetForm();
            // ToDictionary throws on a duplicate or null FKEY, so each policy entry must name a
            // distinct field.
            Dictionary<string, DynamicObject> policyRows =
                                    basedataOrgEntry.ToDictionary<DynamicObject, string>(row => row["FKEY"] as string);


            // The eleven report-entry fields; the entry collection is cleared below only when all
            // eleven were emptied under type 3 in this pass.
            List<string> sNumFields =
                 new List<string>() {"FSuperiorReportType", "FSuperiorPost", "FSupiorIsValid"
                                     , "FSuperiorDescaription"
                                     , "FSuperiorStime"
                                     , "FSuperiorEtime"
                                     , "FSuperiorCreatorId"
                                     , "FSuperiorCreateDate"
                                     , "FSuperiorModifierId"
                                     , "FSuperiorModifyDate"
                                     ,"FIsHrCreate"
                                 };
            List<string> sNumSetNullFields = new List<string>();
            foreach (Field field in info.GetFieldList())
            {
                // Fields without a storage name and proxy fields take no policy value.
                if (StringUtils.IsEmpty(field.FieldName) || (field is ProxyField))
                {
                    continue;
                }
                int controlType = 1;
                string fieldKey = field.Key;
                DynamicObject policyRow;
                if (policyRows.TryGetValue(fieldKey, out policyRow))
                {
                    controlType = Convert.ToInt32(policyRow["FCONTROLTYPEID"]);
                }
                int constrainedType;
                bool isConstrained = this.hsCtrlPropertys.TryGetValue
                                (fieldKey, out constrainedType);
                if (isConstrained)
                {
                    controlType = constrainedType;
                }
                if ((isModified && isConstrained) || (!isModified && !isConstrained))
                {
                    continue;
                }
                Field fieldByKey = info.GetField(fieldKey);
                // Number, use-organization and creating-organization fields keep the values set in
                // GetAllocatedOfbs and are never changed by policy.
                if (fieldByKey == null || fieldByKey.Key == form.NumberFieldKey || fieldByKey.Key == form.UseOrgFieldKey || fieldByKey.Key == form.CreateOrgFieldKey)
                {
                    continue;
                }
                // Image fields are always emptied once they pass the filters above, whatever their
                // control type.
                if (fieldByKey is ImageField)
                {
                    valueSetter.SetEmptyValue(obj, emtryDynamicObject, fieldByKey);
                    continue;
                }
                switch (controlType)
                {
                    // Type 3 empties the field, and report fields of the post form are also
                    // counted for the collection clearing below.
                    case 3:
                        valueSetter.SetEmptyValue(obj, emtryDynamicObject, fieldByKey);
                        if (CheckPreRepotFieldIsSetNull(info.GetForm().Id, controlType, field, sNumFields))
                        {
                            sNumSetNullFields.Add(fieldKey);
                        }
                        continue;
                    // Type 2 writes the policy's default value, or empties the field when the
                    // default is null or empty; e.g. default "X" becomes the field's value.
                    case 2:
                        {
                            string defaultValue = policyRow["FDEFAULTVALUE"] as string;
                            if (ObjectUtils.IsNullOrEmpty(defaultValue))
                            {
                                valueSetter.SetEmptyValue(obj, emtryDynamicObject, fieldByKey);
                                continue;
                            }
                            valueSetter.SetObjValue(obj, defaultValue, fieldByKey);
                            continue;
                        }
                }
                // Any other type keeps the copied value but still collects the field for
                // organization-aware re-resolution after the loop.
                if (fieldByKey is ItemClassField)
                {
                    ItemClassField ifield = (ItemClassField)fieldByKey;
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(ifield.OrgFieldKey))
                    {
                        itemClassFields.Add(ifield);
                    }
                }
                else if (fieldByKey is ILookUpField)
                {
                    ILookUpField lookUpField = (ILookUpField)fieldByKey;
                    // A lookup qualifies only when its target is organization-separated and names
                    // both an organization field and a master-id field, the same rule
                    // GetLookUpFields uses.
                    if ((lookUpField.LookUpObject != null) && BaseDataField.CheckOrgSeprStrategyType(lookUpField.LookUpObject.StrategyType) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(lookUpField.LookUpObject.OrgFieldName) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(lookUpField.LookUpObject.MasterIdFieldName))
                    {
                        lookupFields.Add(lookUpField);
                    }
                }
                // Flex-group fields are collected separately, so a field may be in this list and
                // in one of the lists above.
                if ((fieldByKey is IRelatedFlexGroupField))
                {
                    flexFields.Add(fieldByKey as IRelatedFlexGroupField);
                }
            }

            // 处理关联查询字段
            valueSetter.DealILookUpField(lookupFields, obj, ctx, info);
            //处理辅助属性
            valueSetter.DealWithRelatedFlexGroupField(flexFields, obj, ctx, info);
            // 处理父类字段
            valueSetter.DealWithItemClassField(itemClassFields, obj, ctx, info);

            //处理如果在上级角色上报关系时基础资料与组织过滤，继承的组织允许垮组织时，如果上报组无值，
            //则清空当前继承组织的上报组信息 2020-6-3
            foreach (Entity ent in info.Entrys)
            {
                // Compares eleven with the number of report fields emptied in this pass; e.g. ten
                // emptied out of eleven leaves the report entry collection as it is.
                if ((string.Equals(info.GetForm().Id, "HR_ORG_HRPOST", System.StringComparison.OrdinalIgnoreCase))
                    && (string.Equals(ent.Key, "FReportEntitys", System.StringComparison.OrdinalIgnoreCase))
                    && (sNumFields.Count == sNumSetNullFields.Count))
                {
                    (ent.DynamicProperty.GetValue<DynamicObjectCollection>(obj)).Clear();
                }
            }

        }

        /// <summary>
        /// Same field selection as AdjDataAccToBDCPolicy; lookup and item-class fields are resolved
        /// from the prebuilt allocation table instead of fresh queries, and the value setter must
        /// already be configured by AjustEntitisFast.
        /// </summary>
        private void AdjDataAccToBDCPolicyFast(DynamicObject obj, DynamicObjectCollection basedataOrgEntry, Context ctx, BusinessInfo info, bool isModified, DataTable tbAllocateCollection)
        {
            if (emtryDynamicObject == null)
                emtryDynamicObject = new DynamicObject(obj.DynamicObjectType);

            List<ILookUpField> lookupFields = new List<ILookUpField>();
            List<ItemClassField> itemClassFields = new List<ItemClassField>();
            List<IRelatedFlexGroupField> flexFields = new List<IRelatedFlexGroupField>();

            Form form = info.GetForm();
            // Built again for every object, because each use organization can have its own set of
            // policy rows.
            Dictionary<string, DynamicObject> policyRows = basedataOrgEntry.ToDictionary<DynamicObject, string>(row => row["FKEY"] as string);


            List<string> sNumFields =
                 new List<string>() {"FSuperiorReportType", "FSuperiorPost", "FSupiorIsValid"
                                     , "FSuperiorDescaription"
                                     , "FSuperiorStime"
                                     , "FSuperiorEtime"
                                     , "FSuperiorCreatorId"
                                     , "FSuperiorCreateDate"
                                     , "FSuperiorModifierId"
                                     , "FSuperiorModifyDate"
                                     ,"FIsHrCreate"
                                 };
            List<string> sNumSetNullFields = new List<string>();
            foreach (Field field in info.GetFieldList())
            {
                if (StringUtils.IsEmpty(field.FieldName) || (field is ProxyField))
                {
                    continue;
                }
                int controlType = 1;
                string fieldKey = field.Key;
                DynamicObject policyRow;
                if (policyRows.TryGetValue(fieldKey, out policyRow))
                {
                    controlType = Convert.ToInt32(policyRow["FCONTROLTYPEID"]);
                }
                int constrainedType;
                bool isConstrained = this.hsCtrlPropertys.TryGetValue
                                (fieldKey, out constrainedType);
                if (isConstrained)
                {
                    controlType = constrainedType;
                }
                // Skipped fields keep the value the other pass gave them, so after both passes
                // each field has been handled once.
                if ((isModified && isConstrained) || (!isModified && !isConstrained))
                {
                    continue;
                }
                Field fieldByKey = info.GetField(fieldKey);
                if (fieldByKey == null || fieldByKey.Key == form.NumberFieldKey || fieldByKey.Key == form.UseOrgFieldKey || fieldByKey.Key == form.CreateOrgFieldKey)
                {
                    continue;
                }
                if (fieldByKey is ImageField)
                {
                    valueSetter.SetEmptyValue(obj, emtryDynamicObject, fieldByKey);
                    continue;
                }
                switch (controlType)
                {
                    case 3:
                        valueSetter.SetEmptyValue(obj, emtryDynamicObject, fieldByKey);
                        if (CheckPreRepotFieldIsSetNull(info.GetForm().Id, controlType, field, sNumFields))
                        {
                            sNumSetNullFields.Add(fieldKey);
                        }
                        continue;
                    case 2:
                        {
                            string defaultValue = policyRow["FDEFAULTVALUE"] as string;
                            if (ObjectUtils.IsNullOrEmpty(defaultValue))
                            {
                                valueSetter.SetEmptyValue(obj, emtryDynamicObject, fieldByKey);
                                continue;
                            }
                            valueSetter.SetObjValue(obj, defaultValue, fieldByKey);
                            continue;
                        }
                }
                if (fieldByKey is ItemClassField)
                {
                    ItemClassField ifield = (ItemClassField)fieldByKey;
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(ifield.OrgFieldKey))
                    {
                        itemClassFields.Add(ifield);
                    }
                }
                else if (fieldByKey is ILookUpField)
                {
                    ILookUpField lookUpField = (ILookUpField)fieldByKey;
                    if ((lookUpField.LookUpObject != null) && BaseDataField.CheckOrgSeprStrategyType(lookUpField.LookUpObject.StrategyType) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(lookUpField.LookUpObject.OrgFieldName) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(lookUpField.LookUpObject.MasterIdFieldName))
                    {
                        lookupFields.Add(lookUpField);
                    }
                }
                if ((fieldByKey is IRelatedFlexGroupField))
                {
                    flexFields.Add(fieldByKey as IRelatedFlexGroupField);
                }
            }

            // 处理关联查询字段
            valueSetter.DealILookUpFieldFast(lookupFields, obj, ctx, info, tbAllocateCollection);
            //处理辅助属性
            valueSetter.DealWithRelatedFlexGroupField(flexFields, obj, ctx, info);
            // 父类
            valueSetter.DealWithItemClassFieldFast(itemClassFields, obj, ctx, info, tbAllocateCollection);

            //处理如果在上级角色上报关系时基础资料与组织过滤，继承的组织允许垮组织时，如果上报组无值，
            //则清空当前继承组织的上报组信息 2020-6-3
            foreach (Entity ent in info.Entrys)
            {
                if ((string.Equals(info.GetForm().Id, "HR_ORG_HRPOST", System.StringComparison.OrdinalIgnoreCase))
                    && (string.Equals(ent.Key, "FReportEntitys", System.StringComparison.OrdinalIgnoreCase))
                    && (sNumFields.Count == sNumSetNullFields.Count))
                {
                    (ent.DynamicProperty.GetValue<DynamicObjectCollection>(obj)).Clear();
                }
            }
        }

        /// <summary>
        /// Lists every organization-separated lookup field with an organization field and a
        /// master-id field, excluding number and organization fields, for building the allocation
        /// table.
        /// </summary>
        private List<ILookUpField> GetLookUpFields(BusinessInfo info)
        {
            List<ILookUpField> lookupFields = new List<ILookUpField>();
            Form form = info.GetForm();
            foreach (Field field in info.GetFieldList())
            {
                if (StringUtils.IsEmpty(field.FieldName) || (field is ProxyField)) continue;
                string fieldKey = field.Key;
                Field fieldByKey = info.GetField(fieldKey);

                if (fieldByKey == null || fieldByKey.Key == form.NumberFieldKey || fieldByKey.Key == form.UseOrgFieldKey || fieldByKey.Key == form.CreateOrgFieldKey)
                {
                    continue;
                }
                if (fieldByKey is ILookUpField)
                {
                    ILookUpField lookUpField = (ILookUpField)fieldByKey;
                    if (((lookUpField.LookUpObject != null) && BaseDataField.CheckOrgSeprStrategyType(lookUpField.LookUpObject.StrategyType)) && (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(lookUpField.LookUpObject.OrgFieldName) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(lookUpField.LookUpObject.MasterIdFieldName)))
                    {
                        lookupFields.Add(lookUpField);
                    }
                }
            }
            return lookupFields;
        }

        /// <summary>
        /// Lists item-class fields that name an organization field, using the same exclusions, so
        /// the allocation table covers them too.
        /// </summary>
        private List<ItemClassField> GetItemClassFields(BusinessInfo info)
        {
            List<ItemClassField> lookupFields = new List<ItemClassField>();
            Form form = info.GetForm();
            foreach (Field field in info.GetFieldList())
            {
                if (StringUtils.IsEmpty(field.FieldName) || (field is ProxyField)) continue;
                string fieldKey = field.Key;
                Field fieldByKey = info.GetField(fieldKey);

                if (fieldByKey == null || fieldByKey.Key == form.NumberFieldKey || fieldByKey.Key == form.UseOrgFieldKey || fieldByKey.Key == form.CreateOrgFieldKey)
                {
                    continue;
                }
                if (fieldByKey is ItemClassField)
                {
                    ItemClassField ifield = (ItemClassField)fieldByKey;
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(ifield.OrgFieldKey))
                    {
                        lookupFields.Add(ifield);
                    }
                }
            }
            return lookupFields;
        }

        /// <summary>
        /// True only for control type 3 on the post form, for a field in the report entry whose key
        /// is one of the listed report fields; form, entity and field keys are all compared without
        /// regard to case.
        /// </summary>
        private bool CheckPreRepotFieldIsSetNull(string formId, int controlType, Field field, List<string> preReportFieldList)
        {
            bool isSetNull = false;

            if (!controlType.Equals(3))
            {
                return isSetNull;
            }
            if (!string.Equals(formId, "HR_ORG_HRPOST", System.StringComparison.OrdinalIgnoreCase))
            {
                return isSetNull;
            }
            if (!string.Equals(field.Entity.Key, "FReportEntitys", System.StringComparison.OrdinalIgnoreCase))
            {
                return isSetNull;
            }
            string fieldKey = preReportFieldList.FirstOrDefault<string>(a => a.Equals(field.Key, System.StringComparison.OrdinalIgnoreCase));

            if (fieldKey == null)
            {
                return isSetNull;
            }

            isSetNull = true;
            return isSetNull;
        }

        /// <summary>
        /// Rejects clones whose creating organization has no control policy and clones whose source
        /// is already allocated to the same organization; each error carries the source record's
        /// key and the destination id.
        /// </summary>
        private class AllocateValidator : AbstractValidator
        {
            /// <summary>
            /// Loads existing header-level allocation rows for the source keys and this form into
            /// _allocateList; a row counts as header level when its head source equals its source
            /// or is a single space.
            /// </summary>
            public void LoadAllocateInfo(Context ctx, string allocateTableName, BusinessInfo businessInfo, AllocateParameter allocateParameter, Dictionary<DynamicObject, DynamicObject> allocateObjDic, List<string> numberList)
            {
                AllocateParameter = allocateParameter;

                _businessInfo = businessInfo;

                List<SqlParam> sqlParams = new List<SqlParam>();
                var listId = new HashSet<string>();
                // PkId must be a list of objects; duplicates collapse in the set, so each source
                // key is sent once.
                foreach (object pkId in (List<object>)this.AllocateParameter.PkId)
                {
                    listId.Add(pkId.ToString());
                }

                // The EXISTS clause selects from the id table parameter under the alias b and
                // matches its FID against the allocation table's source id.
                var sourceIdTableSql = StringUtils.GetSqlWithCardinality(listId.Distinct().Count(), "@FSourceId", 2);

                string sql = string.Format("select FENTRYID, FSOURCEID, FDESTID, FSOURCEORGID, FDESTORGID from {0} \r\n                             where EXISTS (" + sourceIdTableSql + " WHERE b.FID={0}.FSourceId) and FFORMID = @FFORMID and (FHEADSOURCEID = FSOURCEID or FHEADSOURCEID = ' ')", allocateTableName);

                sqlParams.Add(new SqlParam("@FSourceId", KDDbType.udt_varchartable, listId.ToArray()));
                sqlParams.Add(new SqlParam("@FFORMID", KDDbType.String, _businessInfo.GetForm().Id));
                _allocateObjDic = allocateObjDic;
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
                {
                    while (reader.Read())
                    {
                        // Duplicate detection depends on these strings having the same form as the
                        // "sourceId:orgId" keys built in Validate.
                        _allocateList.Add(AllocateInfo.GetFormatedSourceIdAndDestOrgId(reader));
                    }
                    reader.Close();
                }
            }

            protected BusinessInfo _businessInfo;

            protected Dictionary<DynamicObject, DynamicObject> _allocateObjDic;

            private AllocateParameter AllocateParameter;

            protected HashSet<string> _allocateList = new HashSet<string>();

            /// <summary>
            /// The entity is always present in hasExist, since Validate fills it from the same
            /// array before calling this.
            /// </summary>
            private bool Exists(Dictionary<ExtendedDataEntity, string> hasExist, ExtendedDataEntity dataEntity)
            {
                return _allocateList.Contains(hasExist[dataEntity]);
            }

            //重载校验方法
            public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
            {
                // The "_Id" suffix reads the use-organization id, so duplicate keys combine the
                // source key with the destination id.
                string orgPN = string.Format("{0}_Id", this._businessInfo.GetField(this._businessInfo.GetForm().UseOrgFieldKey).PropertyName);
                string numberPN = this._businessInfo.GetField(this._businessInfo.GetForm().NumberFieldKey).PropertyName;
                string formName = (string)this._businessInfo.GetForm().Name;
                OrganizationService orgService = new OrganizationService();
                // The policy is loaded again here, independently of the outer operation's copy.
                Dictionary<long, DynamicObjectCollection> basedataControl = orgService.GetBaseDataControlPolicyDObj(base.Context, AllocateParameter.CreateOrgId,
                    _businessInfo.GetForm().Id);

                #region 验证该组织下是否存在基础资料定义策略
                // Without a policy every entity with a named creating organization gets a fatal
                // error; when the form has no usable creating-organization field the method
                // returns here and the duplicate check below is skipped as well.
                if (basedataControl == null)
                {
                    string createOrgPN = _businessInfo.GetForm().CreateOrgFieldKey;
                    if (string.IsNullOrWhiteSpace(createOrgPN))
                    {
                        return;
                    }
                    OrgField createOrg = _businessInfo.GetField(createOrgPN) as OrgField;
                    if (createOrg == null)
                    {
                        return;
                    }
                    DynamicProperty org = createOrg.DynamicProperty;
                    if (org == null)
                    {
                        return;
                    }
                    //织检验逻辑，判断是否已进行过基础资料控制策略的相关分配，如果未分配添加错误关联。
                    foreach (ExtendedDataEntity currentEntity in dataEntities)
                    {
                        DynamicObject orgObj = org.GetValue(currentEntity.DataEntity) as DynamicObject;
                        if (orgObj == null)
                        {
                            continue;
                        }

                        // Entities whose organization has no name get no error message.
                        object value = orgObj[Allocate.orgNameKey];//获取组织名称，用于验证信息输出
                        if (value == null)
                        {
                            continue;
                        }
                        string strAllert = string.Empty;
                        strAllert = string.Format(ResManager.LoadKDString("{2}未在组织{0}下定义基础资料控制策略，编码为“{1}”的{2}不能进行分配！", "002002000008512", SubSystemType.BOS), value.ToString(), currentEntity.DataEntity[numberPN], formName);
                        // The destination id is attached to the error so callers can tell which
                        // organization the failure belongs to.
                        long useOrgId = GetUseOrgId(currentEntity.DataEntity, AllocateParameter);
                        var customizeParam = new Dictionary<string, object>();
                        customizeParam.Add("useOrgId", useOrgId);
                        AddError(validateContext, currentEntity, strAllert, numberPN, customizeParam);
                    }
                }
                #endregion

                #region 验证重复分配
                // Key per clone: source key, colon, destination id; e.g. source 1001 sent to
                // organization 100 gives "1001:100".
                Dictionary<ExtendedDataEntity, string> hasExist = new Dictionary<ExtendedDataEntity, string>();
                foreach (ExtendedDataEntity dataEntity in dataEntities)
                {
                    // The clone must be in the map, or the indexer throws; its source's key is
                    // what earlier allocations are recorded under.
                    var rawObj = _allocateObjDic[dataEntity.DataEntity];
                    object pk = rawObj["Id"];
                    hasExist.Add(dataEntity, string.Format("{0}:{1}", pk == null ? "" : pk.ToString(),
                        dataEntity.DataEntity[orgPN]));
                }

                foreach (ExtendedDataEntity dataEntity in dataEntities)
                {
                    string message = string.Empty;
                    // A key already in _allocateList means this source was allocated to this
                    // organization before, so the clone gets a fatal error.
                    if (Exists(hasExist, dataEntity))
                    {
                        message = string.Format(ResManager.LoadKDString("编码为“{1}”的{2}已经分配到组织“{0}”中，如需重新分配请先操作“取消分配”。", "002002030033202", SubSystemType.BOS),
                                                GetUseOrgName(dataEntity.DataEntity, AllocateParameter), dataEntity.DataEntity[numberPN], formName);

                        long useOrgId = GetUseOrgId(dataEntity.DataEntity, AllocateParameter);
                        var customizeParam = new Dictionary<string, object>();
                        customizeParam.Add("useOrgId", useOrgId);
                        AddError(validateContext, dataEntity, message, numberPN, customizeParam);
                    }
                }

                #endregion
            }

            /// <summary>
            /// Returns the clone's use-organization id, or 0 when the form has no such field or the
            /// value is null or empty.
            /// </summary>
            private long GetUseOrgId(DynamicObject dObj, AllocateParameter param)
            {
                long orgId = 0;
                string useOrgKey = this._businessInfo.GetForm().UseOrgFieldKey;
                if (string.IsNullOrWhiteSpace(useOrgKey))
                {
                    return orgId;
                }
                OrgField useOrg = this._businessInfo.GetField(useOrgKey) as OrgField;
                if (useOrg == null || useOrg.RefIDDynamicProperty == null)
                {
                    return orgId;
                }
                string useOrgIdStr = ObjectUtils.GetString(useOrg.RefIDDynamicProperty.GetValue(dObj));
                if (!String.IsNullOrEmpty(useOrgIdStr))
                {
                    orgId = Convert.ToInt64(useOrgIdStr);
                }
                return orgId;
            }

            /// <summary>
            /// Same lookup as the outer class's method, except that a single destination without a
            /// name is resolved through GetDestOrgNameById.
            /// </summary>
            private string GetUseOrgName(DynamicObject dObj, AllocateParameter param)
            {
                if (param.DestOrgId > 0)
                {
                    if (string.IsNullOrEmpty(param.DestOrgName))
                    {
                        return GetDestOrgNameById(param.DestOrgId);
                    }

                    return param.DestOrgName;
                }
                string useOrgKey = this._businessInfo.GetForm().UseOrgFieldKey;
                if (string.IsNullOrWhiteSpace(useOrgKey))
                {
                    return "";
                }
                OrgField useOrg = this._businessInfo.GetField(useOrgKey) as OrgField;
                if (useOrg == null || useOrg.RefIDDynamicProperty == null)
                {
                    return "";
                }
                object orgId = useOrg.RefIDDynamicProperty.GetValue(dObj);
                if (orgId == null)
                {
                    return "";
                }
                JSONObject jsonObject = JSONObject.Parse(param.DestOrgName);
                if (!jsonObject.ContainsKey(orgId.ToString()))
                {
                    return "";
                }
                return jsonObject[orgId.ToString()] as string;
            }

            /// <summary>
            /// Reads the organization's name from the cached organization view, filtered by the
            /// numeric id; returns "" when no usable row comes back.
            /// </summary>
            private string GetDestOrgNameById(long destOrgId)
            {
                string destOrgName = string.Empty;
                IViewService viewService = ServiceFactory.GetViewService(base.Context);

                List<SelectorItemInfo> selector = new List<SelectorItemInfo>();
                selector.Add(new SelectorItemInfo("FName"));
                string filterString = string.Format("FORGID={0}", destOrgId);
                var orgs = viewService.LoadFromCache(base.Context, "ORG_Organizations", selector, OQLFilter.CreateHeadEntityFilter(filterString));
                DynamicObject orgObj = orgs.FirstOrDefault();
                if (DynamicObjectUtils.Contains(orgObj, Allocate.orgNameKey))
                {
                    destOrgName = orgObj[Allocate.orgNameKey].ToString();
                }
                return destOrgName;
            }

            /// <summary>
            /// Records a fatal error keyed by the source record's key, with the clone's number as
            /// the displayed bill number, or "" when the number is null.
            /// </summary>
            private void AddError(ValidateContext validateContext, ExtendedDataEntity dataEntity, string allert, string numberPN)
            {
                var rawObj = _allocateObjDic[dataEntity.DataEntity];
                object pkValue = rawObj["Id"];
                string pk = pkValue == null ? "" : pkValue.ToString();

                ValidationErrorInfo validationErrorInfo = new ValidationErrorInfo(pk, pk, dataEntity.DataEntityIndex, dataEntity.RowIndex, pk, allert, dataEntity.DataEntity[numberPN] == null ? "" : dataEntity.DataEntity[numberPN].ToString(), Kingdee.BOS.Core.Validation.ErrorLevel.FatalError);
                validateContext.AddError(dataEntity.DataEntity, validationErrorInfo);
            }

            /// <summary>
            /// Same as the overload above, but also attaches the custom parameters, such as the
            /// destination id, to the error.
            /// </summary>
            private void AddError(ValidateContext validateContext, ExtendedDataEntity dataEntity, string allert, string numberPN, Dictionary<string, object> customerParameter)
            {
                var rawObj = _allocateObjDic[dataEntity.DataEntity];
                object pkValue = rawObj["Id"];
                string pk = pkValue == null ? "" : pkValue.ToString();

                ValidationErrorInfo validationErrorInfo = new ValidationErrorInfo(pk, pk, dataEntity.DataEntityIndex, dataEntity.RowIndex, pk, allert, dataEntity.DataEntity[numberPN] == null ? "" : dataEntity.DataEntity[numberPN].ToString(), customerParameter, Kingdee.BOS.Core.Validation.ErrorLevel.FatalError);
                validateContext.AddError(dataEntity.DataEntity, validationErrorInfo);
            }
        }
    }
}
