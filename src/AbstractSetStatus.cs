/*
 * Changes a bill status field, either on the header (head or sub-head entity) or on chosen entry
 * rows, as the shared base of concrete status operations. Excute first reads the StatusConvertItem
 * from the operation parameter and resolves StatusField, returning at once when it is missing;
 * otherwise the base operation runs and the protected overrides here supply validators, field
 * keys, transaction arguments, the status writes and the result messages. Paras carries the
 * approval choice ("0" reject, "1" pass, "2" convert) and an idea text, and PkEntryIds pairs bill
 * ids with entry ids for row changes. Header changes run business-flow tracking before and after
 * setting the status and keep a reserve context in a field that ExecuteOperatinTransaction later
 * applies before saving, so BeforeInvokeFormBusiness must run first. Entry changes convert each
 * chosen row, may roll the head status up, and save in the same step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.App.Core.NetworkCtrl;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 单张据修改状态
    /// </summary>
    public abstract class AbstractSetStatus : AbstractOprerationService
    {
        /// <summary>
        /// 当前操作者
        /// </summary>
        private DynamicObject _operater;
        /// <summary>
        /// 预占上下文
        /// </summary>
        private ReserveContext _reserveContext = null;
        /// <summary>
        /// 业务流程跟踪处理对象
        /// </summary>
        private BusinessFlowTrackerApply _bfTrackerApply = null;

        /// <summary>
        /// 行ID的列表
        /// </summary>
        public List<KeyValuePair<object, object>> PkEntryIds { get; set; }

        /// <summary>
        /// 参数列表
        /// </summary>
        public List<object> Paras { get; set; }

        public AbstractSetStatus(Context ctx) : base(ctx) { }

        /// <summary>
        /// Must run before anything reads ConvertItem or StatusField, which is why Excute calls it
        /// first. The operation parameter must be a StatusConvertItem; otherwise ConvertItem is
        /// null and the key lookup on the next lines throws.
        /// </summary>
        protected void GetParameters()
        {
            var businessInfo = this.BusinessInfo.GetForm();
            //列表的单据转换项
            this.ConvertItem = this.FormOperation.Parmeter as StatusConvertItem;

            // StatusField ends up null when ConvertStatusKey names no field, and Excute then
            // stops. A field of another type makes this cast throw.
            this.StatusField = (BillStatusField)this.BusinessInfo.GetField(this.ConvertItem.ConvertStatusKey);
        } 

        /// <summary>
        /// The base validators are kept, and the workflow validator is appended after them when the
        /// conditions in AddWorflowValidator hold.
        /// </summary>
        protected override void AddValidators(List<Kingdee.BOS.Core.Validation.AbstractValidator> validators)
        {
            base.AddValidators(validators);
            AddWorflowValidator(validators);
        }
        /// <summary>
        /// Adds a workflow validator only when all of these hold: a conversion item exists and asks
        /// for a workflow check, the option has no value under "_WfActivityInstance_", and the list
        /// holds no validator with that full type name yet.
        /// </summary>
        private void AddWorflowValidator(List<Kingdee.BOS.Core.Validation.AbstractValidator> validators)
        {
            if ((this.ConvertItem == null) || !ConvertItem.IsCheckWorflow)
            {
                return;
            }

            var processInstance = this.Option.GetVariableValue<Kingdee.BOS.Workflow.Interface.ObjectActivityInstanceCollection>("_WfActivityInstance_", null);
            if (processInstance != null)
            {
                return;
            }

            string validatorName = "Kingdee.BOS.Workflow.App.Core.Validator.WorkflowValidator";

            // The type name is compared without regard to case, so calling this more than once
            // still leaves a single workflow validator in the list.
            if (validators.Exists((Kingdee.BOS.Core.Validation.AbstractValidator i) => StringUtils.EqualsIgnoreCase(validatorName, i.GetType().FullName)))
            {
                return;
            }
            // Any failure while resolving or constructing the type is swallowed. The list then has
            // no workflow validator, and the operation goes on without one.
            try
            {
                // Adding the assembly name turns the type name into an assembly-qualified name, so
                // the type can be resolved from that assembly.
                validatorName = validatorName + ", Kingdee.BOS.Workflow.App.Core";
                Type type = TypesContainer.GetOrRegister(validatorName);
                if (type != null)
                {
                    object instance = Activator.CreateInstance(type);
                    if (instance != null)
                    {
                        // An instance that does not derive from AbstractValidator is dropped here
                        // and never added.
                        Kingdee.BOS.Core.Validation.AbstractValidator action = instance as Kingdee.BOS.Core.Validation.AbstractValidator;
                        if (action != null)
                        {
                            validators.Add(action);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 执行基类统一操作
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public override IOperationResult Excute(object[] ids)
        {
            #region 变更状态的逻辑
            List<NetworkCtrlResult> lstNetCtrlResults = new List<NetworkCtrlResult>();
            NetworkCtrlService networkCtrlService = new NetworkCtrlService();
            #endregion
            IOperationResult operationResult = null;
            // ConvertItem and StatusField are filled here before base.Excute, because the
            // overrides that base run use both without null checks.
            this.GetParameters();

            // With no status field there is nothing to convert. The current OperationResult is
            // returned without validation, saving or messages.
            if (this.StatusField == null)
            {
                //如果查找状态字段为空，无属性更改务必马上退出
                return this.OperationResult;
            }

            operationResult = base.Excute(ids);

            return operationResult;
        }

        /// <summary>
        /// 批量Commit 变更状态 释放互斥信息，仅供当前方法内部使用，调用方不使用
        /// </summary>
        /// <param name="service"></param>
        /// <param name="lstResults"></param>
        private void DoCommitNetCtrl(NetworkCtrlService service, List<NetworkCtrlResult> lstResults)
        {
            // Commits the given network-control results in one batch call. This releases the mutex
            // entries begun in DoCheckAndBeginNetCtrl.
            service.BatchCommitNetCtrl(this.Context, lstResults);
        }

        /// <summary>
        /// 检查网控信息，Begin网控信息，仅供当前方法内部使用，调用方不使用
        /// </summary>
        /// <param name="service"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        private List<NetworkCtrlResult> DoCheckAndBeginNetCtrl(NetworkCtrlService service, ref object[] ids)
        {
            // Without a network-control object for the operation, ids are left untouched and null
            // is returned.
            if (this.FormOperation.NetworkCtrlObject == null)
            {
                return null;
            }
            List<NetWorkRunTimeParam> lstNetWorkRunTimeParam = new List<NetWorkRunTimeParam>();    //所有要检查网控的单据
            List<NetWorkRunTimeParam> lstNetCtrl = new List<NetWorkRunTimeParam>();          //单据无法检查网控，所以用这个集合来传递给Begin
            List<NetworkCtrlResult> lstNetWorkResults = new List<NetworkCtrlResult>();
            List<NetworkCtrlResult> lstNetCtrlResults = new List<NetworkCtrlResult>();
            List<string> lstIds = new List<string>();            //网控成功的单据内码集合
            List<string> lstIdsEx = new List<string>();          //Begin网控成功的单据内码集合

            //单据无法检查网控的单据内码（数据稽核实体不存在、互斥配置不存在、启用互斥配置为false的会校验成功）
            List<object> notCtrl = new List<object>();

            // One runtime parameter is built per id. Its description is "form name - bill number -
            // operation name", and the middle part is left out when no number is found.
            foreach (object id in ids)
            {
                NetWorkRunTimeParam p = new NetWorkRunTimeParam();
                p.BillName = BusinessInfo.GetForm().Name;       //单据名称
                p.InterID = id.ToString();                      //某张单据标识（内码等等）
                p.OperationName = FormOperation.OperationName;  //操作码（Create，UnSubmit这样填写）
                // When SelectedRows is null, GetBillNo loads the bill from the database, so this
                // is one read per id.
                string fNumber = GetBillNo(id);
                if (string.IsNullOrWhiteSpace(fNumber))
                {

                    p.OperationDesc = BusinessInfo.GetForm().Name + "-" + FormOperation.OperationName;
                }
                else
                {
                    p.OperationDesc = BusinessInfo.GetForm().Name + "-" + fNumber + "-" + FormOperation.OperationName; //响应描述（单据类型 - 单据编号 操作描述，比如：销售订单-SO00002-审核）
                }

                lstNetWorkRunTimeParam.Add(p);
            }

            //开始调用Check网控方法
            lstNetWorkResults = service.CheckNetCtrl
                (
                    this.Context,
                    FormOperation.NetworkCtrlObject,
                    lstNetWorkRunTimeParam
                );

            if (lstNetWorkResults != null)
            {
                // If there is exactly one result and it failed, the whole operation aborts with
                // that message. When there are more results, failed ids are only left out.
                // Example: ids 1 and 2 where only 1 passes give lstIds of ["1"].
                if (lstNetWorkResults.Count == 1 && !lstNetWorkResults[0].StartSuccess)
                {
                    throw new KDBusinessException("", lstNetWorkResults[0].Message);
                }
                //网控成功的单据
                var vIdsNetOk = lstNetWorkResults.Where(p => p.StartSuccess == true).Select(p => p.InterID);
                if (vIdsNetOk != null)
                {
                    lstIds = vIdsNetOk.ToList();
                }

                //获取实体不存在情况的单据集合
                List<string> returnIds = lstNetWorkResults.Select(p => p.InterID).ToList();
                // Ids that got no result at all from the check are the ones the check could not
                // judge. They are sent to BatchBeginNetCtrl instead. Example: ids 1,2,3 with
                // results only for 1 and 2 leave id 3 for the begin call.
                var vIdsNetNoExists = ids.Where(p => !returnIds.Contains(p.ToString()));
                if (vIdsNetNoExists != null)
                {
                    notCtrl = vIdsNetNoExists.ToList();
                    var vNetCtrl = lstNetWorkRunTimeParam.Where(p => notCtrl.Contains(p.InterID));
                    if (vNetCtrl != null)
                    {
                        lstNetCtrl = vNetCtrl.ToList();
                    }
                }
            }

            //处理begin的网控方法
            if (lstNetCtrl.Count > 0)
            {
                // Only the ids the check could not judge are begun here, and their results become
                // the method's return value.
                lstNetCtrlResults = service.BatchBeginNetCtrl(
                    this.Context,
                    FormOperation.NetworkCtrlObject,
                    lstNetCtrl,
                    false);

                if (lstNetCtrlResults != null)
                {
                    var vIdsBeginOk = lstNetCtrlResults.Where(p => p.StartSuccess);
                    if (vIdsBeginOk != null)
                    {
                        lstIdsEx = vIdsBeginOk.Select(p => p.InterID).ToList();
                    }
                }
            }

            // Ids whose begin succeeded join the ids that passed the check, forming the set that
            // may continue.
            if (lstIdsEx.Count > 0)
            {
                foreach (string sid in lstIdsEx)
                {
                    lstIds.Add(sid);
                }
            }

            // ids is replaced only when at least one id passed; otherwise it keeps its original
            // contents. Distinct removes an id that appears in both lists, and the new array holds
            // string ids.
            if (lstIds.Count > 0)
            {
                ids = lstIds.Distinct().ToArray();
            }

            // Only the begin results are returned, not the check results. These are the entries
            // DoCommitNetCtrl commits.
            return lstNetCtrlResults;
        }

        /// <summary>
        /// 获取单据编号，如果是无单据编号的单据，获取主键对应的名称
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string GetBillNo(object id)
        {
            // Returns an empty string when no number can be found. Callers then leave the number
            // out of the description.
            string fNumber = "";
            if (SelectedRows != null)
            {
                // A row matches when its PrimaryKeyValue equals the id's string form. Only the
                // first match is used.
                var vFormBill = SelectedRows.Where(p => p.PrimaryKeyValue.Equals(id.ToString())).FirstOrDefault();
                if (vFormBill != null)
                {
                    // The first non-blank value wins, in this order: BillNo, then Number, then
                    // Name.
                    if (!string.IsNullOrWhiteSpace(vFormBill.BillNo))
                    {
                        fNumber = vFormBill.BillNo;
                    }
                    else if (!string.IsNullOrWhiteSpace(vFormBill.Number))
                    {
                        fNumber = vFormBill.Number;
                    }
                    else if (!string.IsNullOrWhiteSpace(vFormBill.Name))
                    {
                        fNumber = vFormBill.Name;
                    }
                }
            }
            else
            {
                // With no selected rows, the bill is loaded by id through _subBusinessInfo's type,
                // and the value of BillNoFiled is read from it. Nothing is loaded when BillNoFiled
                // is null.
                if (this.BillNoFiled != null)
                {
                    DynamicObjectType subDynamicObjectType = this._subBusinessInfo.GetDynamicObjectType();
                    BusinessDataReader dataReader = new BusinessDataReader(this.Context);
                    DynamicObject[] subDynamicObjects = dataReader.Load(new object[] { id }, subDynamicObjectType, true);
                    if (subDynamicObjects != null && subDynamicObjects.Count() > 0)
                    {
                        fNumber = this.BillNoFiled.DynamicProperty.GetValue(subDynamicObjects[0]).ToString();
                    }
                }
            }

            return fNumber;
        }

        /// <summary>
        /// 构造结束操作事务的参数
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        protected override EndOperationTransactionArgs CreateEndOperationTransactionArgs(DynamicObject[] objs)
        {
            // The end arguments carry the same entity key, row pairs and parameters as the begin
            // arguments. StatusField is not null here because Excute returns early when it is.
            EndSetStatusTransactionArgs endTransArgs = new EndSetStatusTransactionArgs(objs, this.StatusField.EntityKey, this.PkEntryIds, this.Paras);

            return endTransArgs;
        }

        /// <summary>
        /// 构造开始操作事务的参数
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        protected override BeginOperationTransactionArgs CreateBeginOperationTransactionArgs(DynamicObject[] objs)
        {
            // Builds the begin-transaction arguments from the status field's entity key,
            // PkEntryIds and Paras.
            BeginSetStatusTransactionArgs beginTransArgs = new BeginSetStatusTransactionArgs(objs, this.StatusField.EntityKey, this.PkEntryIds, this.Paras);

            return beginTransArgs;
        }

        /// <summary>
        /// 业务操作之前的处理
        /// </summary>
        /// <param name="objs"></param>
        protected override void BeforeInvokeFormBusiness(DynamicObject[] objs)
        {
            // Only header and sub-head status fields are converted here. Entry-row statuses are
            // set later in ExecuteOperatinTransaction. The order is tracking before, then the
            // status write for each bill, then tracking after, which leaves _reserveContext set
            // for the transaction step.
            if (this.StatusField.Entity is Kingdee.BOS.Core.Metadata.EntityElement.HeadEntity || this.StatusField.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubHeadEntity)
            {
                this.SaveConvertDataBefore(this.Context, this.BusinessInfo, objs, this.Paras, this.Option);

                foreach (DynamicObject entity in objs)
                {
                    //设置单据状态
                    this.SetBillStatus(entity, this.Paras);
                }

                this.SaveConvertDataAfter(this.Context, this.BusinessInfo, objs, this.Paras, this.Option);
            }
        }

        /// <summary>
        /// 执行操作（调用存储过程等）
        /// </summary>
        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            // The header path applies the reservation and then saves. The entry path converts rows
            // and saves inside SetEntryBillStatus. ClearCache runs after either path.
            if (this.StatusField.Entity is Kingdee.BOS.Core.Metadata.EntityElement.HeadEntity || this.StatusField.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubHeadEntity)
            {
                // Uses the _reserveContext kept by SaveConvertDataBefore or SaveConvertDataAfter.
                // When it is null, or has no sheets, nothing happens.
                ExecuteReserveServer();

                //执行保存
                BusinessDataWriter dataWriter = new BusinessDataWriter(this.Context);
                dataWriter.Save(this.BusinessInfo, objs, this.Option);
            }
            else
            {
                //单据体状态转换保存
                this.SetEntryBillStatus(objs, this.PkEntryIds, this.Paras);
            }
            ClearCache();
        }
        /// <summary>
        /// 设置操作信息
        /// </summary>
        /// <param name="objs"></param>
        protected override void SetOperateResult(DynamicObject[] objs)
        {
            // An empty or null array adds no messages.
            if (ListUtils.IsEmpty(objs))
            {
                return;
            }

            // isBatch is true for two or more bills and is passed on to GetMessage for every
            // message.
            bool isBatch = objs.Length == 1 ? false : true;

            //报错信息带状态转后的状态描述
            if ((this.StatusField.Entity is HeadEntity) || (this.StatusField.Entity is SubHeadEntity))
            {
                string billNoKey = string.Empty;
                // The bill-number key is taken from the first bill's type and used for all bills.
                // It stays empty when that type lacks the property, and then Number is not set.
                Field field = BusinessInfo.GetBillNoField();
                if (field != null)
                {
                    DynamicObjectType dynamicObjectType = objs[0].DynamicObjectType;
                    billNoKey = dynamicObjectType.Properties.ContainsKey(field.PropertyName) ? field.PropertyName : string.Empty;
                }

                foreach (DynamicObject entity in objs)
                {
                    OperateResult operateResult = new OperateResult();
                    // A header result has the bill Id as PKValue and a RowIndex of 0.
                    operateResult.PKValue = entity["Id"];
                    operateResult.RowIndex = 0;
                    // DataEntityIndex is copied only when the success map holds this key;
                    // otherwise it keeps its default.
                    if (OperationResult.MapSuccessDataEnityIndex != null && OperationResult.MapSuccessDataEnityIndex.ContainsKey(operateResult.PKValue))
                    {
                        operateResult.DataEntityIndex = OperationResult.MapSuccessDataEnityIndex[operateResult.PKValue];
                    }
                    operateResult.SuccessStatus = true;
                    //操作成功输出信息
                    operateResult.MessageType = MessageType.InvFormStateChangeInfo;
                    operateResult.Message = this.GetMessage(isBatch, entity, -1);
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billNoKey))
                    {
                        operateResult.Number = ObjectUtils.Object2String(entity[billNoKey]);
                    }
                    this.OperationResult.OperateResult.Add(operateResult);
                }
                return;
            }

            // Entry path: one result is added per selected row, not per bill. RowIndex is the
            // zero-based position in the collection, and seq is that position plus one unless a
            // sequence field supplies a value.
            foreach (DynamicObject dataEntity in objs)
            {
                DynamicProperty entryProperty;
                dataEntity.DynamicObjectType.Properties.TryGetValue(this.StatusField.Entity.EntryName, out entryProperty);

                if (entryProperty != null)
                {
                    DynamicObjectCollection entryObjs = dataEntity[this.StatusField.Entity.EntryName] as DynamicObjectCollection;

                    // Ids come back as strings, so each row's Id is also turned into a string
                    // before Contains compares them.
                    List<object> ids = this.GetEntryIds(this.PkEntryIds, dataEntity["Id"].ToString());

                    int entryObjIndex = 0;

                    foreach (DynamicObject entryObj in entryObjs)
                    {
                        if (ids.Contains(entryObj["Id"].ToString()))
                        {
                            //顺序号
                            int seq = entryObjIndex + 1;

                            if (!ObjectUtils.IsNullOrEmpty(this.StatusField.Entity.SeqFieldKey) && this.StatusField.Entity.SeqDynamicProperty != null)
                            {
                                // The position-based seq is passed as the fallback value. Example:
                                // selected rows at positions 0 and 2 with no sequence field give
                                // seq 1 and 3, and RowIndex 0 and 2.
                                seq = ObjectUtils.Object2Int(this.StatusField.Entity.SeqDynamicProperty.GetValue(entryObj), seq);
                            }

                            OperateResult operateResult = new OperateResult();
                            operateResult.PKValue = entryObj["Id"];
                            operateResult.RowIndex = entryObjIndex;
                            if (OperationResult.MapSuccessDataEnityIndex != null && OperationResult.MapSuccessDataEnityIndex.ContainsKey(operateResult.PKValue))
                            {
                                operateResult.DataEntityIndex = OperationResult.MapSuccessDataEnityIndex[operateResult.PKValue];
                            }
                            operateResult.SuccessStatus = true;
                            //操作成功输出信息
                            operateResult.MessageType = MessageType.InvFormStateChangeInfo;
                            operateResult.Message = this.GetMessage(isBatch, dataEntity, seq);
                            this.OperationResult.OperateResult.Add(operateResult);
                        }
                        // The index advances for every row, selected or not, so RowIndex always
                        // matches the row's place in the collection.
                        entryObjIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// 获取单据指定的明细表pk值集合
        /// </summary>
        /// <param name="pkEntryIds"></param>
        /// <param name="pkId"></param>
        /// <returns></returns>
        public List<object> GetEntryIds(List<KeyValuePair<object, object>> pkEntryIds, string pkId)
        {
            // Keeps the pairs whose key's string form equals pkId and returns their values as
            // strings. Example: pairs (100,1),(100,2),(200,3) with pkId "100" give ["1","2"]. The
            // result is empty when nothing matches.
            List<object> entryIds = new List<object>();
            List<KeyValuePair<object, object>> result = pkEntryIds.Where(p => p.Key.ToString() == pkId).ToList();
            foreach (KeyValuePair<object, object> kvPair in result)
            {
                entryIds.Add(kvPair.Value.ToString());
            }
            return entryIds;
        }

        /// <summary>
        /// 设置单据体状态（执行变更逻辑）
        /// </summary>
        /// <param name="objs"></param>
        private void SetEntryBillStatus(DynamicObject[] objs, List<KeyValuePair<object, object>> pkEntryIds, List<object> paras)
        {
            // For each bill and each requested entry id, finds the row, records its old status,
            // converts the row, and then checks whether the head status should follow.
            string statusValue = "";
            List<object> ids = null;
            foreach (DynamicObject dataEntity in objs)
            {
                DynamicProperty entryProperty;
                dataEntity.DynamicObjectType.Properties.TryGetValue(this.StatusField.Entity.EntryName, out entryProperty);

                if (entryProperty != null)
                {
                    DynamicObjectCollection entryObjs = dataEntity[this.StatusField.Entity.EntryName] as DynamicObjectCollection;

                    ids = GetEntryIds(pkEntryIds, dataEntity["Id"].ToString());

                    foreach (object entryId in ids)
                    {
                        DynamicObject entryObj = entryObjs.FirstOrDefault(p => p["Id"].ToString() == entryId.ToString());
                        // For the Portal client, a missing row marks the operation failed, adds a
                        // warning and returns at once, so no bill in objs is saved. Other clients
                        // skip the missing row.
                        if (entryObj == null && this.Context.ClientType == ClientType.Portal)
                        {
                            this.OperationResult.IsSuccess = false;
                            String message = String.Format(ResManager.LoadKDString("内码为{0}的分录不存在，可能已经被删除。", "002002000019498", SubSystemType.BASE), entryId);
                            this.OperationResult.ValidationErrors.Add(new ValidationErrorInfo(string.Empty, entryId.ToString(), 0, 0, entryId.ToString(), message, string.Empty, ErrorLevel.Warning));
                            return;
                        }
                        if (entryObj == null)
                        {
                            continue;
                        }

                        // The old status is read before SetBillStatus overwrites it, because
                        // SetHeadBillStatus compares the other rows against that old value.
                        statusValue = this.StatusField.DynamicProperty.GetValue(entryObj).ToString();
                        //单据体行状态转换
                        this.SetBillStatus(entryObj, paras);
                        //判断和设置单据头状态
                        this.SetHeadBillStatus(dataEntity, statusValue);
                    }
                }
            }
            //强制设置到主键
            DynamicObjectType dynamicObjectType = objs[0].DynamicObjectType;
            // Assigns primary keys to objects that have none, using the first bill's type for all
            // of them. objs must not be empty here.
            SequenceReader sequenceReader = new SequenceReader(this.Context);
            sequenceReader.AutoSetPrimaryKey(objs, dynamicObjectType);
            //执行保存
            BusinessDataWriter dataWriter = new BusinessDataWriter(this.Context);
            // Saves every bill in objs, including bills where no requested row was found.
            dataWriter.Save(this.BusinessInfo, objs, this.Option);
        }
        /// <summary>
        /// 设置单据头状态
        /// </summary>
        /// <param name="dataEntity"></param>
        private void SetHeadBillStatus(DynamicObject dataEntity, string entryStatusValue)
        {
            // Works only when the status field is on an entry entity. It is called once per
            // converted row, so a bill's head may be written several times with the same
            // HeadStatusValue.
            if ((this.StatusField != null) && (this.StatusField.Entity is EntryEntity))
            {
                BillStatusField headStatus = null;
                DynamicProperty entryProperty;
                dataEntity.DynamicObjectType.Properties.TryGetValue(this.StatusField.Entity.EntryName, out entryProperty);
                if (entryProperty != null)
                {
                    DynamicObjectCollection entryObjs = dataEntity[this.StatusField.Entity.EntryName] as DynamicObjectCollection;
                    // When IsHeadOperation is false, the head is never touched. The whole if/else
                    // below is the body of this if.
                    if (this.ConvertItem.IsHeadOperation)//是否单据头转状态
                        if (this.ConvertItem.IsAllCompass)//同一结果，单据全同状态才转状态
                        {
                            bool allAtTarget = true;
                            bool entryResult = false;
                            for (int i = 0; i < entryObjs.Count(); i++)
                            {
                                entryResult = false;
                                DynamicObject entryObj = entryObjs[i];
                                // Every row is compared with the conversion target, not with the
                                // old status. An empty entry collection leaves allAtTarget true, so the
                                // head status is still written. Example: rows B,B,A with target B
                                // give allAtTarget false and the head is untouched.
                                if (entryObj[this.StatusField.PropertyName].ToString() == this.ConvertItem.ConvertStatusValue)//行状态转换目标状态
                                    entryResult = true;//全部行状态是同一状态
                                allAtTarget &= entryResult;
                            }
                            //变更单据头状态
                            if (allAtTarget)//单据表体全部状态转换成功（全是同一种状态）
                            {
                                // The head field comes from HeadStatusKey. For a sub-head field,
                                // the value is written to the first element of the sub-head
                                // collection, not to the bill itself.
                                headStatus = (BillStatusField)this.BusinessInfo.GetField(this.ConvertItem.HeadStatusKey);
                                DynamicObject stausHeadDataEntity = dataEntity;
                                if (headStatus.Entity is SubHeadEntity)
                                {
                                    stausHeadDataEntity = (headStatus.Entity.DynamicProperty.GetValue(dataEntity) as DynamicObjectCollection)[0] as DynamicObject;
                                }

                                //设置目标单据头状态
                                headStatus.DynamicProperty.SetValue(stausHeadDataEntity, this.ConvertItem.HeadStatusValue);
                                // The status item matching HeadStatusValue decides the operator
                                // and date stamping. When no item matches, SetOperationInfo does
                                // nothing.
                                StatusItem headStatusItem = headStatus.StatusItems.Where(m => m.StatusValue == this.ConvertItem.HeadStatusValue).FirstOrDefault();
                                SetOperationInfo(stausHeadDataEntity, headStatusItem);
                            }
                        }
                        else
                        {
                            bool allAtOldStatus = true;
                            bool entryResult = false;
                            for (int i = 0; i < entryObjs.Count(); i++)
                            {
                                entryResult = false;
                                DynamicObject entryObj = entryObjs[i];
                                // This branch compares the rows with the status the current row
                                // had before conversion. The head changes as soon as at least one
                                // row differs. Example: old status A, rows now B,A,A give allAtOldStatus
                                // false, so the head status is set.
                                if (entryObj[this.StatusField.PropertyName].ToString() == entryStatusValue)//当前转换行状态
                                    entryResult = true;//全部行状态是同一状态
                                allAtOldStatus &= entryResult;
                            }
                            // Example: the converted row was A before conversion and every row is
                            // still A. Then allAtOldStatus stays true and the head is left
                            // unchanged.
                            if (!allAtOldStatus)//单据表体有一个以上和当前状态不一样
                            {
                                //变更单据头状态
                                headStatus = (BillStatusField)this.BusinessInfo.GetField(this.ConvertItem.HeadStatusKey);
                                DynamicObject stausHeadDataEntity = dataEntity;
                                if (headStatus.Entity is SubHeadEntity)
                                {
                                    stausHeadDataEntity = (headStatus.Entity.DynamicProperty.GetValue(dataEntity) as DynamicObjectCollection)[0] as DynamicObject;
                                }

                                //设置目标单据头状态
                                headStatus.DynamicProperty.SetValue(stausHeadDataEntity, this.ConvertItem.HeadStatusValue);
                                StatusItem headStatusItem = headStatus.StatusItems.Where(m => m.StatusValue == this.ConvertItem.HeadStatusValue).FirstOrDefault();
                                SetOperationInfo(stausHeadDataEntity, headStatusItem);
                            }
                        }
                }
            }
        }

        /// <summary>
        /// 单据状态的转换方法
        /// </summary>
        /// <param name="dataEntity"></param>
        protected void SetBillStatus(DynamicObject dataEntity, List<object> paras)
        {
            // Converts the status of one object, either a whole bill or a single entry row. The
            // field is looked up again from ConvertStatusKey, which is the same key that set
            // StatusField.
            StatusItem statusItem = null;
            TextField ideaField;
            DynamicObject getIdeaDataEntity = null;
            //转换目标状态
            BillStatusField statusField = (BillStatusField)this.BusinessInfo.GetField(this.ConvertItem.ConvertStatusKey);

            if (statusField != null)
            {
                DynamicObject convertWriteDataEntity = dataEntity;
                if (statusField.Entity is SubHeadEntity)
                {
                    DynamicObjectCollection dataEntitys = statusField.Entity.DynamicProperty.GetValue(dataEntity) as DynamicObjectCollection;
                    // A sub-head with no element has nothing to write to. Nothing changes, and no
                    // operator or date is stamped.
                    if (dataEntitys.Count <= 0)
                    {
                        return;
                    }
                    convertWriteDataEntity = dataEntitys[0] as DynamicObject;
                }
                var opertype = "";//审批类型0:驳回、 1：通过、 2：转审
                var ideatext = "";
                // Paras picks the target value: "0" gives RejectStatusValue, "1" gives
                // PassStatusValue, "2" gives ConvertStatusValue. Example: ["1","ok"] writes
                // PassStatusValue and the idea "ok". Any other first value writes no status but
                // still writes the idea.
                if (paras != null)
                {
                    if (paras.Count >= 1)
                    {
                        opertype = paras[0].ToString();
                    }
                    // Without a second element the idea text is empty. If an idea field is set up,
                    // that empty text replaces the stored idea.
                    if (paras.Count >= 2)
                    {
                        ideatext = paras[1].ToString();
                    }
                    if (opertype == "0")
                    {
                        statusItem = statusField.StatusItems.Where(m => m.StatusValue == this.ConvertItem.RejectStatusValue).FirstOrDefault();
                        statusField.DynamicProperty.SetValue(convertWriteDataEntity, this.ConvertItem.RejectStatusValue);
                    }
                    else if (opertype == "1")
                    {
                        statusItem = statusField.StatusItems.Where(m => m.StatusValue == this.ConvertItem.PassStatusValue).FirstOrDefault();
                        statusField.DynamicProperty.SetValue(convertWriteDataEntity, this.ConvertItem.PassStatusValue);
                    }
                    else if (opertype == "2")
                    {
                        statusItem = statusField.StatusItems.Where(m => m.StatusValue == this.ConvertItem.ConvertStatusValue).FirstOrDefault();
                        statusField.DynamicProperty.SetValue(convertWriteDataEntity, this.ConvertItem.ConvertStatusValue);
                    }
                    //写入审批意见
                    if ((ideaField = (TextField)this.BusinessInfo.GetField(this.ConvertItem.IdeaKey)) != null)//填写审批意见
                    {
                        getIdeaDataEntity = dataEntity;
                        if (ideaField.Entity is SubHeadEntity)
                        {
                            getIdeaDataEntity = (ideaField.Entity.DynamicProperty.GetValue(dataEntity) as DynamicObjectCollection)[0] as DynamicObject;
                        }
                        ideaField.DynamicProperty.SetValue(getIdeaDataEntity, ideatext);
                    }
                }
                else
                {
                    // With null Paras the conversion always targets ConvertStatusValue.
                    statusItem = statusField.StatusItems.Where(m => m.StatusValue == this.ConvertItem.ConvertStatusValue).FirstOrDefault();
                    statusField.DynamicProperty.SetValue(convertWriteDataEntity, this.ConvertItem.ConvertStatusValue);
                }
                // The original object is passed, not the sub-head element, because
                // SetOperationInfo resolves the sub-head separately for each field. When
                // statusItem is null, nothing is stamped.
                SetOperationInfo(dataEntity, statusItem);
            }
        }

        /// <summary>
        /// Loads the current user once per instance, shaped by the field's complex property type.
        /// The same object is then reused for every bill and row.
        /// </summary>
        private void LoadCurrentOperater(UserField field)
        {
            if (this._operater == null)
            {
                DynamicObjectType ot = (DynamicObjectType)field.DynamicProperty.ComplexPropertyType;
                ViewService service = new ViewService();
                this._operater = service.LoadSingle(this.Context, this.Context.UserId, ot);
            }
        }

        /// <summary>
        /// Uses the status item's operator and date keys. With IsClearOperationKey set, both fields
        /// are reset; otherwise they get the current user, the user id and the system time.
        /// </summary>
        private void SetOperationInfo(DynamicObject dataEntity, StatusItem item)
        {
            if (item != null)
            {
                UserField operationerField = this.BusinessInfo.GetField(item.OperationerKey) as UserField;
                if (operationerField != null)
                {
                    DynamicObject getDataEntity = dataEntity;
                    if (operationerField.Entity is SubHeadEntity)
                    {
                        // For a sub-head field, the value goes to the first element of the
                        // sub-head collection.
                        getDataEntity = (operationerField.Entity.DynamicProperty.GetValue(dataEntity) as DynamicObjectCollection)[0] as DynamicObject;
                    }
                    if (!item.IsClearOperationKey)
                    {
                        //设置单据操作者信息
                        this.LoadCurrentOperater(operationerField);
                        operationerField.DynamicProperty.SetValue(getDataEntity, this._operater);
                        operationerField.RefIDDynamicProperty.SetValue(getDataEntity, this.Context.UserId);
                    }
                    else
                    {
                        operationerField.DynamicProperty.ResetValue(getDataEntity);
                        operationerField.RefIDDynamicProperty.ResetValue(getDataEntity);
                    }
                }

                Field operationDateField = this.BusinessInfo.GetField(item.OperationDateKey);
                if (operationDateField != null)
                {
                    if (operationDateField.Entity is SubHeadEntity)
                    {
                        // The parameter itself is reassigned here, which is harmless because the
                        // operator part has already used the original object.
                        dataEntity = (operationDateField.Entity.DynamicProperty.GetValue(dataEntity) as DynamicObjectCollection)[0] as DynamicObject;
                    }
                    if (!item.IsClearOperationKey)
                    {
                        //设置单据操作时间
                        ITimeService timeService = ServiceHelper.GetService<ITimeService>();
                        // The time comes from ITimeService for this context, not from the local
                        // clock.
                        DateTime dateTime = timeService.GetSystemDateTime(this.Context);
                        operationDateField.DynamicProperty.SetValue(dataEntity, dateTime);
                    }
                    else
                    {
                        operationDateField.DynamicProperty.ResetValue(dataEntity);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the field keys the later writes need, so that loaded objects include them: the
        /// status, the idea, the head status, and the operator and date fields of the status items
        /// that SetBillStatus and SetHeadBillStatus will use.
        /// </summary>
        protected override void PreparePropertys(List<string> fieldKeys)
        {
            base.PreparePropertys(fieldKeys);
            string opertype = "";

            if (this.ConvertItem != null)
            {
                if (!string.IsNullOrEmpty(this.ConvertItem.ConvertStatusKey))
                    fieldKeys.Add(this.ConvertItem.ConvertStatusKey);
                if (!string.IsNullOrEmpty(this.ConvertItem.IdeaKey))
                    fieldKeys.Add(this.ConvertItem.IdeaKey);

                if (this.ConvertItem.IsHeadOperation)
                {
                    if (!string.IsNullOrEmpty(this.ConvertItem.HeadStatusKey))
                        fieldKeys.Add(this.ConvertItem.HeadStatusKey);
                    // The head status item is looked up with HeadStatusValue, the same value
                    // SetHeadBillStatus writes, so its operator and date keys get loaded.
                    BillStatusField statusField = this.BusinessInfo.GetField(this.ConvertItem.HeadStatusKey) as BillStatusField;
                    if (statusField != null)
                    {
                        StatusItem item = statusField.StatusItems.Where(m => m.StatusValue == this.ConvertItem.HeadStatusValue).FirstOrDefault();
                        if (item != null)
                        {
                            if (item.OperationerKey != null && item.OperationerKey != "")
                                fieldKeys.Add(item.OperationerKey);
                            if (item.OperationDateKey != null && item.OperationDateKey != "")
                                fieldKeys.Add(item.OperationDateKey);
                        }
                    }
                }
            }
            StatusItem statusItem = null;
            if (Paras != null)
            {
                // The first element is read only when present; an empty list leaves no status item.
                if (Paras.Count > 0)
                    opertype = Paras[0].ToString();

                // This mirrors the choice in SetBillStatus. Example: Paras ["0"] adds the keys of
                // the reject item. An unknown first value adds no item keys. StatusField must be
                // set, which GetParameters ensures.
                if (opertype == "0")
                    statusItem = StatusField.StatusItems.Where(m => m.StatusValue == this.ConvertItem.RejectStatusValue).FirstOrDefault();
                else if (opertype == "1")
                    statusItem = StatusField.StatusItems.Where(m => m.StatusValue == this.ConvertItem.PassStatusValue).FirstOrDefault();
                else if (opertype == "2")
                    statusItem = StatusField.StatusItems.Where(m => m.StatusValue == this.ConvertItem.ConvertStatusValue).FirstOrDefault();

            }
            else
            {
                statusItem = StatusField.StatusItems.Where(m => m.StatusValue == this.ConvertItem.ConvertStatusValue).FirstOrDefault();

            }
            if (statusItem != null)
            {
                if (statusItem.OperationerKey != null && statusItem.OperationerKey != "")
                    fieldKeys.Add(statusItem.OperationerKey);
                if (statusItem.OperationDateKey != null && statusItem.OperationDateKey != "")
                    fieldKeys.Add(statusItem.OperationDateKey);
            }

            // A separate tracker instance adds whatever keys business-flow tracking needs for this
            // operation.
            BusinessFlowTrackerApply bfTrackerApply = new BusinessFlowTrackerApply(this.Context, this.BusinessInfo, this.Option);
            bfTrackerApply.PreparePropertys(this.FormOperation, fieldKeys);
        }

        /// <summary>
        /// 保存单据转换之前数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="objs"></param>
        /// <param name="paras"></param>
        internal void SaveConvertDataBefore(Context ctx, BusinessInfo info, DynamicObject[] objs, List<object> paras, OperateOption option)
        {
            // The operation code is compared in upper case, so any casing of "Cancel" or
            // "UnCancel" matches. Those two operations are handled only in SaveConvertDataAfter.
            if (this.FormOperation.Operation.ToUpperInvariant() == "CANCEL")
            {
                //作废操作不处理
                return;
            }
            if (FormOperation.Operation.ToUpperInvariant() == "UNCANCEL")
            {
                //反作废操作不处理
                return;
            }
            // Only "2" does work here: it runs an un-audit through the tracker and keeps its
            // reserve context. A value of "0", a missing list or an empty list does nothing.
            if (paras != null && paras.Count > 0)
            {
                var paraValue = paras[0].ToString();
                if (paraValue == "1")
                {
                    //通过不处理
                    return;
                }
                if (paraValue == "2")
                {
                    //做反审核处理（业务流程跟踪、预占等）
                    BusinessFlowTrackerApply bft = CreateBFTracker();
                    bft.UnAudit(objs);

                    //保存预占上下文
                    _reserveContext = bft.ReserveContext;
                }
            }
        }

        /// <summary>
        /// 保存单据转换之后数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="objs"></param>
        /// <param name="paras"></param>
        internal void SaveConvertDataAfter(Context ctx, BusinessInfo info, DynamicObject[] objs, List<object> paras, OperateOption option)
        {
            // CreateBFTracker returns the cached instance, so this step shares the tracker used in
            // SaveConvertDataBefore.
            BusinessFlowTrackerApply bft = CreateBFTracker();

            // Cancel and UnCancel take priority over Paras. Otherwise only a first parameter of
            // "1" triggers Audit; "0" or "2" only refresh the reserve context.
            if (this.FormOperation.Operation.ToUpperInvariant() == "CANCEL")
            {
                bft.Cancel(objs);
            }
            else if (this.FormOperation.Operation.ToUpperInvariant() == "UNCANCEL")
            {
                bft.UnCancel(objs);
            }
            else if (paras != null && paras.Count > 0)
            {
                var paraValue = paras[0].ToString();
                if (paraValue == "1")
                {
                    //通过操作的处理
                    bft.Audit(objs, "Audit");
                }
            }
            //保存预占上下文
            _reserveContext = bft.ReserveContext;
        }

        /// <summary>
        /// Applies the reserved quantities held in _reserveContext. It returns without work when
        /// there is no context or the context has no sheets.
        /// </summary>
        private void ExecuteReserveServer()
        {
            //预占
            if (_reserveContext == null || _reserveContext.Sheets == null)
            {
                return;
            }
            //执行预占数量的预占处理
            ReserveApply reserveApply = new ReserveApply(this.Context, _reserveContext);
            reserveApply.Execute();
        }

        /// <summary>
        /// 单据跟踪流程设置
        /// </summary>
        /// <returns></returns>
        private BusinessFlowTrackerApply CreateBFTracker()
        {
            // One tracker is created per instance, preferring _subBusinessInfo when it is set. The
            // settings below are applied again on every call, so later changes to the shared
            // network-control values are picked up.
            if (_bfTrackerApply == null)
            {
                _bfTrackerApply = new BusinessFlowTrackerApply(this.Context, this._subBusinessInfo ?? this.BusinessInfo, this.Option);
            }
            _bfTrackerApply.IsReleaseAfterOperation = true;

            _bfTrackerApply.NetWorkCtrlResults = WB_NetWorkCtrlResults;

            // An empty request is created when none exists and stored back on this instance, so
            // the tracker and this operation share the same object.
            if (BFNetworkCtrlRequest == null) BFNetworkCtrlRequest = new BFNetworkCtrlRequest();
            _bfTrackerApply.BFNetworkCtrlRequest = BFNetworkCtrlRequest;

            return _bfTrackerApply;
        }
    }
}
