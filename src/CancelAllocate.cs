/*
 * Cancels the allocation of business data to destination organisations by deleting the records
 * that were allocated to them. GetAllocatedOfbs clones each source object once per destination
 * organisation and records each clone's source Id in _allocateObjDic. AddValidators loads the
 * matching allocation-table rows through the nested validator, which shares that dictionary and
 * the returned list with this class. Validate rejects clones that fail its checks and drops their
 * rows from the shared list, so ExecuteOperatinTransaction deletes only the destination records
 * that remain. UpdateOperationResult then turns each delete result into fatal errors and success
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.BusinessEntity.Organizations;
using System.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.Resource;


namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Operation service whose validator filters the allocation rows and whose transaction deletes
    /// the destination records those rows point to.
    /// </summary>
    internal class CancelAllocate : AbstractOprerationService
    {
        private const string orgNameKey = "Name";

        /// <summary>
        /// 分配信息表名
        /// </summary>
        public string AllocateTableName { get; set; }

        /// <summary>
        /// Maps each clone made by GetAllocatedOfbs to its source object's Id string. The key is
        /// the clone instance itself, so the validator can only look up those exact objects. The
        /// same dictionary instance is handed to the validator in AddValidators.
        /// </summary>
        private Dictionary<DynamicObject, string> _allocateObjDic = new Dictionary<DynamicObject, string>();
        /// <summary>
        /// When DestOrgId is greater than zero it names one destination org and DestOrgName is that
        /// org's name. When it is zero, DestOrgName is a JSON object whose keys are org ids and
        /// whose values are org names.
        /// </summary>
        private AllocateParameter AllocateParameter;

        /// <summary>
        /// 当前单据生成的分配信息列表
        /// </summary>
        protected List<AllocateInfo> _allocateList;

        /// <summary>
        /// Only stores the parameter; the allocation rows are loaded later, in AddValidators.
        /// </summary>
        public CancelAllocate(Context ctx, AllocateParameter allocateParameter)
            : base(ctx)
        {
            this.AllocateParameter = allocateParameter;
        }

        /// <summary>
        /// Deletes the DestId of every allocation row still in _allocateList after validation, in
        /// batches. The delete service works on BusinessInfo, the current form.
        /// </summary>
        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            List<string> lstPk = new List<string>();

            IDeleteService service = ServiceHelper.GetService<IDeleteService>();

            #region 此处增加当前业务单据的删除服务的初始化
            IOperationResult operationResult;
            //批量删除

            foreach (AllocateInfo info in _allocateList)
            {
                // A batch is sent once it holds more than 200 keys, that is at 201, and the
                // current key then starts the next batch. For example, 450 rows give deletes of
                // 201, 201 and a final 48.
                if (lstPk.Count > 200)
                {
                    operationResult = service.Delete(base.Context, BusinessInfo, lstPk.ToArray());
                    UpdateOperationResult(operationResult);
                    // When the delete returns no successful entities the batch is still cleared
                    // and the current key starts the next batch.
                    if ((operationResult).SuccessDataEnity == null)
                    {
                        lstPk.Clear();
                        lstPk.Add(info.DestId);
                        continue;
                    }
                    lstPk.Clear();
                }
                lstPk.Add(info.DestId);
            }

            // Sends the last, partly filled batch.
            operationResult = service.Delete(Context, BusinessInfo, lstPk.ToArray());
            UpdateOperationResult(operationResult);
            #endregion
        }

        /// <summary>
        /// Merges one delete call's result into this operation's result. Validation errors become
        /// fatal errors, and successful deletes become success entries.
        /// </summary>
        private void UpdateOperationResult(Kingdee.BOS.Core.DynamicForm.IOperationResult result)
        {
            #region 记录验证未通过的记录
            foreach (Kingdee.BOS.Core.Validation.ValidationErrorInfo info in result.ValidationErrors)
            {
                // The delete's DataEntityIndex is used as a position in this operation's Rows and
                // mapped to that row's own DataEntityIndex. The list is rebuilt for every error.
                List<ExtendedDataEntity> rows = this.OperationResult.Rows.ToList();
                int entityIndex = rows[info.DataEntityIndex].DataEntityIndex;
                string caption = ResManager.LoadKDString("取消分配", "002002000003407", SubSystemType.BOS, new object[0]);
                string message = ResManager.LoadKDString("目标组织的记录删除不成功导致取消分配失败：", "002002030032230", SubSystemType.BOS, new object[0]) + info.Message;
                ValidationErrorInfo item = new ValidationErrorInfo(info.DisplayToFieldKey, info.BillPKID, entityIndex, info.RowIndex, info.Id, message, caption, ErrorLevel.FatalError);
                base.OperationResult.ValidationErrors.Add(item);
            }
            // Any delete error marks the whole operation as failed, even if other batches
            // succeeded.
            if (result.ValidationErrors.Count > 0)
            {
                this.OperationResult.IsSuccess = false;
            }
            #endregion
            #region 记录成功结果
            string formCaption = (String)BusinessInfo.GetForm().Name; //业务单据的名称标识
            string numberField = BusinessInfo.GetField(BusinessInfo.GetForm().NumberFieldKey).PropertyName;
            string nameField = BusinessInfo.GetField(BusinessInfo.GetForm().NameFieldKey).PropertyName;
            #region 此处增加当前业务对操作结果中成功列表的创建，--- 可以根据不同的业务情况传入不用内容。
            // Without a list of successful entities, no success entries are added for this batch.
            if (result.SuccessDataEnity == null)
            {
                return;
            }
            // Indexes the deleted entities by their "Id". A duplicate Id would make ToDictionary
            // throw.
            Dictionary<object, DynamicObject> dynamicObjs = result.SuccessDataEnity.ToDictionary(o => o["Id"]);
            //已知的删除成功的分配对象如果删除目的数据成功，则保留，否则变成删除失败
            foreach (var item in result.OperateResult)
            {
                DynamicObject dObj;
                // Result entries whose key is not among the successful entities are skipped, so
                // they get no success message.
                if (!dynamicObjs.TryGetValue(item.PKValue, out dObj))
                {
                    continue;
                }
                OperateResult successResult = new OperateResult();
                successResult.PKValue = dObj["Id"];
                successResult.RowIndex = item.RowIndex;
                successResult.Name = dObj[nameField].ToString();
                successResult.Number = dObj[numberField].ToString();
                successResult.SuccessStatus = item.SuccessStatus;
                successResult.MessageType = item.MessageType;
                // The message names the destination org (resolved by GetUseOrgName), the record
                // number and the form caption.
                successResult.Message = string.Format(ResManager.LoadKDString("成功取消了分配到组织“{0}”编码为“{1}”的{2}！","002002030007996",SubSystemType.BOS, new object[0]), GetUseOrgName(dObj, AllocateParameter), dObj[numberField].ToString(), formCaption); //创建操作结果成功消息
                OperationResult.OperateResult.Add(successResult);
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// Returns the destination org name. For a single target org this is DestOrgName itself;
        /// otherwise the record's use-org id is looked up in the DestOrgName JSON. It returns ""
        /// when the form has no use-org field, the field has no id property, the value is null or
        /// the id is not a key.
        /// </summary>
        private string GetUseOrgName(DynamicObject dObj, AllocateParameter param)
        {
            if (param.DestOrgId > 0)
            {
                return param.DestOrgName;
            }

            string useOrgFieldKey = BusinessInfo.GetForm().UseOrgFieldKey;
            if (string.IsNullOrWhiteSpace(useOrgFieldKey))
            {
                return "";
            }

            OrgField objDataField = BusinessInfo.GetField(useOrgFieldKey) as OrgField;
            if (objDataField == null || objDataField.RefIDDynamicProperty == null)
            {
                return "";
            }
            object useOrgObj = objDataField.RefIDDynamicProperty.GetValue(dObj);
            if (useOrgObj == null)
            {
                return "";
            }

            // Example: DestOrgName {"100":"A","200":"B"} and a use-org id of 200 give "B".
            JSONObject jsonObj = JSONObject.Parse(param.DestOrgName);
            if (!jsonObj.ContainsKey(useOrgObj.ToString()))
            {
                return "";
            }
            return jsonObj[useOrgObj.ToString()] as string;
        }

        /// <summary>
        /// 按目标组织复制数据对象，设置使用组织和临时主键
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public DynamicObject[] GetAllocatedOfbs(DynamicObject[] objs)
        {
            // Clones every object once per target org and gives each clone the target use org and
            // a temporary string key. Example: 2 orgs and 3 objects give 6 clones in org-major
            // order, with keys "1" to "6".
            BusinessDataService businessDataService = new BusinessDataService();
            SequenceReader sequenceReader = new SequenceReader(this.Context);

            List<DynamicObject> allocatedObjs = new List<DynamicObject>();
            int seqInt = 1;
            // Stays true when the form has no use-org field; the clones then keep the source's use
            // org.
            bool par = true;
            OrgField orgF = null;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.BusinessInfo.GetForm().UseOrgFieldKey))
            {
                orgF = BusinessInfo.GetField(this.BusinessInfo.GetForm().UseOrgFieldKey) as OrgField;
                par = false;
            }
            List<long> orgList = new List<long>();
            // The org ids are taken from the JSON keys, the same rule the validator uses in
            // LoadAllocateInfo.
            if (AllocateParameter.DestOrgId == 0)
            {
                JSONObject jsonObj = JSONObject.Parse(AllocateParameter.DestOrgName);
                foreach ( string key in  jsonObj.Keys) {
                    orgList.Add(Convert.ToInt64(key));
                }
            }
            else
            {
                orgList.Add(AllocateParameter.DestOrgId);
            }

            DynamicProperty primaryKey = this.BusinessInfo.GetDynamicObjectType().PrimaryKey;
            foreach (long orgid in orgList)
            {
                foreach (DynamicObject dObj in objs)
                {
                    DynamicObject newDObj = (DynamicObject)OrmUtils.Clone(dObj, true, true);
                    // Must happen before validation, because the validator resolves each entity's
                    // source Id through this dictionary.
                    _allocateObjDic.Add(newDObj, dObj["Id"].ToString());

                    if (!par)
                    {
                        orgF.RefIDDynamicProperty.SetValue(newDObj, orgid);
                    }

                    // The sequence is shared across all orgs, so the keys are unique within one
                    // call but start again at "1" on the next call.
                    primaryKey.SetValue(newDObj, Convert.ToString(seqInt++));
                    allocatedObjs.Add(newDObj);

                }
            }

            return allocatedObjs.ToArray();
        }

        //不需要重载这个方法，只是针对主键的字段
        protected override void SetOperateResult(DynamicObject[] objs)
        {
            
        }

        protected override void AddValidators(List<AbstractValidator> validators)
        {
            base.AddValidators(validators);
            CancelAllocateValidator validator = new CancelAllocateValidator();
            // The validator works on the form's first entity.
            validator.EntityKey = BusinessInfo.Entrys[0].Key;
            // _allocateList receives the validator's own list instance, so rows removed during
            // Validate are also absent when ExecuteOperatinTransaction runs.
            _allocateList = validator.LoadAllocateInfo(this.Context, AllocateTableName, BusinessInfo, AllocateParameter.PkId, AllocateParameter.DestOrgId, AllocateParameter.DestOrgName, _allocateObjDic);
            validators.Add(validator);
        }

        /// <summary>
        /// 取消分配的验证逻辑
        /// </summary>
        private class CancelAllocateValidator : AbstractValidator
        {
            /// <summary>
            /// 当前单据生成的分配信息列表
            /// </summary>
            protected List<AllocateInfo> _allocateList = new List<AllocateInfo>();
            /// <summary>
            /// 当前单据生成的分配信息列表
            /// </summary>
            protected HashSet<string> _allocateOrgInfo = new HashSet<string>();

            /// <summary>
            /// The state below is set by LoadAllocateInfo, which must run before Validate.
            /// </summary>
            protected BusinessInfo _businessInfo;
            //目标组织id列表,取消分配为具体的组织的时候，该值有
            protected long _destOrgId;
            /// <summary>
            /// Either a single org name or the org-id-to-name JSON, following the rule on
            /// DestOrgId.
            /// </summary>
            protected string _destOrgIdsName;
            protected Dictionary<DynamicObject, string> _allocateObjDic;
            /// <summary>
            /// Maps "SourceId_DestOrgId" to the DestId of the first allocation row read for that
            /// pair.
            /// </summary>
            protected Dictionary<string, string> useOrgPKIdDic = new Dictionary<string, string>();
            /// <summary>
            /// Destination ids of all kept rows; they drive the in-sync lookup in Validate.
            /// </summary>
            private HashSet<string> _lstDestIds = new HashSet<string>();

            /// <summary>
            /// Reads the allocation rows of this form whose source id is one of sourceIds, and
            /// keeps only those whose DestOrgId is a target org. It fills the list, the
            /// formatted-key set, the destination ids and useOrgPKIdDic, then returns the list
            /// instance itself.
            /// </summary>
            public List<AllocateInfo> LoadAllocateInfo(Context ctx, string allocateTableName, BusinessInfo businessInfo, List<object> sourceIds, long destOrgId, string destOrgIdsName, Dictionary<DynamicObject, string> allocateObjDic)
            {
                _businessInfo = businessInfo;
                _destOrgId = destOrgId;
                _destOrgIdsName = destOrgIdsName;
                _allocateObjDic = allocateObjDic;
                List<string> sIds = new List<string>();
                foreach (var sourceId in sourceIds)
                {
                    sIds.Add(sourceId.ToString());
                }
                HashSet<long> orgIdSet = new HashSet<long>();
                if (_destOrgId == 0)
                {
                    JSONObject jsonObj = JSONObject.Parse(_destOrgIdsName);
                    foreach (string key in jsonObj.Keys)
                    {
                        orgIdSet.Add(Convert.ToInt64(key));
                    }
                }
                else
                {
                    orgIdSet.Add(_destOrgId);
                }

                List<SqlParam> parameters = new List<SqlParam>();
                // The source ids go in as one table-valued parameter. The generated subquery is
                // aliased b, which the EXISTS clause below refers to as b.FID.
                parameters.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, sIds.ToArray()));
                parameters.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, _businessInfo.GetForm().Id));
                string inSql = StringUtils.GetSqlWithCardinality(sIds.Distinct().Count(), "@IDS", 2, false);

                string sqlString = string.Format("select FENTRYID, FSOURCEID, FDESTID, FSOURCEORGID, FDESTORGID \r\n" +
                "from {0} where  EXISTS (" + inSql + "\r\n" +
                "WHERE b.FID={0}.FSourceId) and FFORMID = @FFORMID", allocateTableName);

                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sqlString, parameters))
                {
                    while (reader.Read())
                    {
                        AllocateInfo info = AllocateInfo.Create(reader);
                        // Rows for orgs outside the target set are dropped here rather than in
                        // SQL.
                        if (orgIdSet.Contains(info.DestOrgId))
                        {
                            _allocateList.Add(info);
                            _allocateOrgInfo.Add(info.GetFormatedSourceIdAndDestOrgId());
                            _lstDestIds.Add(info.DestId);
                            // On a repeated pair the first DestId read wins, and later rows leave
                            // the map unchanged.
                            if (!useOrgPKIdDic.ContainsKey(info.SourceId + "_" + info.DestOrgId))
                            {
                                useOrgPKIdDic.Add(info.SourceId + "_" + info.DestOrgId, info.DestId);
                            }
                        }
                    }

                    reader.Close();
                    return _allocateList;
                }
            }

            /// <summary>
            /// Finds the allocation row for a clone by comparing the row's formatted key with
            /// "sourceId:useOrgId". The source id comes from _allocateObjDic and the use-org id
            /// from the "&lt;property&gt;_Id" value. It returns the first match, or false with an
            /// empty target id.
            /// </summary>
            private bool ExistsAllocatePredicate(ExtendedDataEntity dataEntity, out AllocateInfo curAllocate,out string targetId)
            {
                string pkField = string.Format("{0}_Id", _businessInfo.GetField(_businessInfo.GetForm().UseOrgFieldKey).PropertyName);
                object value = dataEntity.DataEntity[pkField];
                // Throws KeyNotFoundException for an entity that is not one of the registered
                // clones.
                string key = _allocateObjDic[dataEntity.DataEntity];
                foreach (AllocateInfo objInfo in _allocateList)
                {
                    string info = string.Format("{0}:{1}", key, value);
                    if (objInfo.GetFormatedSourceIdAndDestOrgId() == info)
                    {
                        targetId = objInfo.DestId;
                        curAllocate = objInfo;
                        return true;
                    }                  
                }
                curAllocate = null;
                targetId = string.Empty;
                return false;
            }

            //获取正在同步中的记录Id列表
            private HashSet<string> GetInSyncAllocateDestIds(Context ctx, List<string> destIds, string formId)
            {
                StringBuilder builder = new StringBuilder();
                // Collects detail object ids from auto-allocation log details of this form where
                // both the header run status and the detail status equal 'I'.
                builder.AppendLine(@"SELECT DISTINCT T1.FDetailObjectId,T1.FCreateOrgId,T1.FAllocateOrgId 
                                FROM 
                                 (select FID,FObjectTypeId from T_ORG_AUTOALLOCLOGINFO where FObjectTypeId=@formId and FRUNSTATUS='I' ) T0
                                JOIN 
                                 (select FID,FDetailObjectTypeId,FDetailObjectId,FCreateOrgId,FAllocateOrgId from T_ORG_AUTOALLOCLOGDETAIL where FDetailStatus='I') T1
                                ON T0.FID=T1.FID ");
                List<SqlParam> paramList = new List<SqlParam>();
                paramList.Add(new SqlParam("@formId", KDDbType.AnsiString, formId));
                // With no ids, no WHERE clause is added and every such detail for the form is
                // returned. Validate only calls this when it has destination ids.
                if (destIds.Count > 0)
                {
                    string inSql = StringUtils.GetSqlWithCardinality(destIds.Count, "@IDS", 2, false);
                    builder.AppendLine("WHERE EXISTS (" + inSql + " where T1.FDetailObjectId = b.FID)");
                    paramList.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, destIds.ToArray()));
                }
                HashSet<string> result = new HashSet<string>();
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, builder.ToString(), paramList))
                {
                    while (reader.Read())
                    {
                        string detailObjectId = DBReaderUtils.GetValue<string>(reader, "FDetailObjectId");
                        result.Add(detailObjectId);
                    }
                    reader.Close();
                }
                return result;
            }

            /// <summary>
            /// Same lookup as the outer GetUseOrgName, but it takes the org id and the name or JSON
            /// as arguments.
            /// </summary>
            private string GetUseOrgName(DynamicObject dObj, long orgId, string orgName)
            {
                if (orgId > 0)
                {
                    return orgName;
                }

                string useOrgFieldKey = _businessInfo.GetForm().UseOrgFieldKey;
                if (string.IsNullOrWhiteSpace(useOrgFieldKey))
                {
                    return "";
                }

                OrgField objDataField = _businessInfo.GetField(useOrgFieldKey) as OrgField;
                if (objDataField == null || objDataField.RefIDDynamicProperty == null)
                {
                    return "";
                }

                object useOrgObj = objDataField.RefIDDynamicProperty.GetValue(dObj);
                if (useOrgObj==null)
                {
                    return "";
                }

                JSONObject jsonObj = JSONObject.Parse(orgName);
                if (!jsonObj.ContainsKey(useOrgObj.ToString()))
                {
                    return "";
                }
                return jsonObj[useOrgObj.ToString()] as string;
            }

            public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
            {
                //设计好当前单据所有的字段信息
                Form form = _businessInfo.GetForm();
                // Both the use-org and the create-org field keys must resolve, or GetField returns
                // nothing usable here.
                string useOrgFieldKey = _businessInfo.GetField(_businessInfo.GetForm().UseOrgFieldKey).PropertyName;//使用组织
                string createOrgFieldKey = _businessInfo.GetField(_businessInfo.GetForm().CreateOrgFieldKey).PropertyName;//创建组织
                string useOrgFieldPK = string.Format("{0}_Id", useOrgFieldKey);
                string createOrgFieldPK = string.Format("{0}_Id", createOrgFieldKey);//创建组织主键
                string formCaption = (String)form.Name; //业务单据的名称标识
                string numberFied = _businessInfo.GetField(_businessInfo.GetForm().NumberFieldKey).PropertyName;
                EnumPkFieldType pkType = form.PkFieldType;//主键类型
                HashSet<string> inSyncAllocateDestIds = new HashSet<string>();
                // Without destination ids the in-sync set stays empty and no query runs.
                if (_lstDestIds.Count > 0)
                {
                    inSyncAllocateDestIds = this.GetInSyncAllocateDestIds(ctx, _lstDestIds.ToList(), _businessInfo.GetForm().Id);
                }
                Dictionary<string, ExtendedDataEntity> canCancelAllocateExtDataEntity = new Dictionary<string, ExtendedDataEntity>();
                Dictionary<string, AllocateInfo> canCancelAllocateObjInfo = new Dictionary<string, AllocateInfo>();
                foreach (ExtendedDataEntity dataEntity in dataEntities)
                {
                    AllocateInfo targetAllocateObj = null;
                    string targetId = string.Empty;
                    string caption = ResManager.LoadKDString("取消分配", "002002000003407", SubSystemType.BOS, new object[0]);
                    // First check: a clone with no allocation row for its source and use org gets
                    // a fatal error. This branch removes nothing from the list.
                    if (!this.ExistsAllocatePredicate(dataEntity,out targetAllocateObj,out targetId))
                    {//当前要删除的单据在记录里没有找到该分配过去的单据
                        long useOrgId = Convert.ToInt64(dataEntity[useOrgFieldPK]);
                        Dictionary<string, object> paraDic = new Dictionary<string, object>();
                        paraDic.Add("useOrgId", useOrgId);
                        // The source Id stands in as the field key, the bill PK and the error Id.
                        ValidationErrorInfo validationErrorInfo = new ValidationErrorInfo(_allocateObjDic[dataEntity.DataEntity],
                            _allocateObjDic[dataEntity.DataEntity],
                            dataEntity.DataEntityIndex, dataEntity.RowIndex,
                            _allocateObjDic[dataEntity.DataEntity],
string.Format(ResManager.LoadKDString("编码为“{1}”的{2}在组织“{0}”中不存在，或者不是由当前组织分配过去的。","002002030007999",SubSystemType.BOS, new object[0]), GetUseOrgName(dataEntity.DataEntity,_destOrgId,_destOrgIdsName), dataEntity.DataEntity[numberFied], formCaption), caption, paraDic, ErrorLevel.FatalError);
                        validateContext.AddError(dataEntity.DataEntity, validationErrorInfo);

                        continue;
                    }
                    //能走到这里，说明根据组织id能找到当前的记录，但是是生成的原始记录还是分配过来的记录的对应的源单
                    //判断使用组织id  是否和记录的目标单据id是否相同，如果相同则说明是生成团记录，如果不相同则说明，当前记录是分配到这个组织来的一个分身。如果是生成的，不允许删除
                    long useOrgId1 = Convert.ToInt64(dataEntity[useOrgFieldPK]);
                    long createOrgId = Convert.ToInt64(dataEntity[createOrgFieldPK]);
                    string sourceId = _allocateObjDic[dataEntity.DataEntity];
                    // Second check: if the destination recorded for this source and org equals the
                    // entity's "msterId" and its use org differs from its create org, it is
                    // reported as an original record. Its row is then removed so it is not
                    // deleted.
                    if (useOrgPKIdDic.ContainsKey(sourceId + "_" + useOrgId1))
                    {
                        bool shouldValidated = false;
                        // The key type decides the comparison. Character keys compare as strings;
                        // other keys are converted to long, so "0012" and 12 would match.
                        if (pkType == EnumPkFieldType.Character)
                        {//字符型主键
                            string pkId = useOrgPKIdDic[sourceId + "_" + useOrgId1];
                            string curPkId = dataEntity["msterId"] as string;
                            if (pkId == curPkId)
                            {
                                shouldValidated = true;
                            }
                        }
                        else
                        {
                            long pkId = Convert.ToInt64(useOrgPKIdDic[sourceId + "_" + useOrgId1]);
                            long curPkId = Convert.ToInt64(dataEntity["msterId"]);
                            if (pkId == curPkId)
                            {
                                shouldValidated = true;
                            }
                        }
                        if (shouldValidated && useOrgId1 != createOrgId)
                        {
                            Dictionary<string, object> paraDic = new Dictionary<string, object>();
                            paraDic.Add("useOrgId", useOrgId1);
                            ValidationErrorInfo validationErrorInfo = new ValidationErrorInfo(_allocateObjDic[dataEntity.DataEntity],
                            _allocateObjDic[dataEntity.DataEntity],
                            dataEntity.DataEntityIndex, dataEntity.RowIndex,
                             _allocateObjDic[dataEntity.DataEntity],
                            string.Format(ResManager.LoadKDString("在组织“{0}”中编码为“{1}”的{2}为原始的创建记录，做过基础资料变更，不能取消分配！", "002002030033310", SubSystemType.BOS, new object[0]), GetUseOrgName(dataEntity.DataEntity, _destOrgId, _destOrgIdsName), dataEntity.DataEntity[numberFied], formCaption), caption, paraDic, ErrorLevel.FatalError);
                            validateContext.AddError(dataEntity.DataEntity, validationErrorInfo);
                            _allocateList.Remove(targetAllocateObj);
                            continue;
                        }
                    }
                    //同步中的记录不能取消分配
                    if (inSyncAllocateDestIds.Contains(targetId))
                    {
                        long useOrgId = Convert.ToInt64(dataEntity[useOrgFieldPK]);
                        Dictionary<string, object> paraDic = new Dictionary<string, object>();
                        paraDic.Add("useOrgId", useOrgId);
                        // Unlike the other errors, the bill PK here is the destination id rather
                        // than the source id.
                        ValidationErrorInfo validationErrorInfo = new ValidationErrorInfo(_allocateObjDic[dataEntity.DataEntity],
                            targetId,
                            dataEntity.DataEntityIndex, dataEntity.RowIndex,
                            _allocateObjDic[dataEntity.DataEntity],
                        string.Format(ResManager.LoadKDString("编码为“{0}”的{1}存在正在同步中的数据，不能取消分配", "002002030033430", SubSystemType.BOS, new object[0]), dataEntity.DataEntity[numberFied], formCaption), caption, paraDic, ErrorLevel.FatalError);
                        validateContext.AddError(dataEntity.DataEntity, validationErrorInfo);
                        _allocateList.Remove(targetAllocateObj);
                        continue;
                    }
                    else
                    {
                        
                            // Entities that pass all three checks keep their allocation row and
                            // are indexed by destination id, a later entity replacing an earlier
                            // one with the same id.
                            canCancelAllocateExtDataEntity[targetId] = dataEntity;
                            canCancelAllocateObjInfo[targetId] = targetAllocateObj;
                    }
                }
            }
        }
    }
}
