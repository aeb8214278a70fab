/*
 * Saves business documents. Setup registers a tree-model plug-in when the form uses one, and reads
 * SHA-256 signatures from the options to resolve a compare table. Validation builds per-field,
 * sub-entity, existence and push validators ahead of the base ones. A pre-business hook stamps
 * creation and modification dates and users, sets status, records business-flow conversion data
 * and refreshes hash fields. The transaction step runs the reserve step, records signatures of new
 * entities, writes the data and commits queued SQL tasks. _reserveContext links SaveConvertData to
 * ExecuteReserveServer, and the entity list captured in BeforeValidateHashSignature feeds
 * ValidateHashSignature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.BusinessEntity.BillType;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.App.Core.WebAPI;


namespace Kingdee.BOS.App.Core
{
    public class Save : AbstractSave
    {
        public Save(Context ctx) : base(ctx)
        {
        }
 
        /// <summary>
        /// Maps a data entity index to its SHA-256 signature string from the options. It is read
        /// only when _hashTableName is set, which requires this map to be non-null and non-empty.
        /// </summary>
        private Dictionary<int, string> _hashValues = new Dictionary<int, string>();

        /// <summary>
        /// Stays empty unless signatures were supplied; while empty, ValidateHashSignature does
        /// nothing.
        /// </summary>
        private string _hashTableName = string.Empty;

        /// <summary>
        /// Captured entity list. Its count must equal the saved object count before any signatures
        /// are recorded.
        /// </summary>
        private List<ExtendedDataEntity> _extendedDataEntitys;

        /// <summary>
        /// Produced by SaveConvertData and consumed by ExecuteReserveServer; null means there is no
        /// reserve work.
        /// </summary>
        private ReserveContext _reserveContext;

        public override void Initialize(BusinessInfo info, string operation, OperateOption option = null)
        {
            // The code below reads BusinessInfo, FormOperation and Option only after the base
            // call.
            base.Initialize(info, operation, option);

            if (BusinessInfo.GetForm().UseTreeModel)
            {
                TreeModelSavePlugIn plugin = new TreeModelSavePlugIn();
                plugin.SetContext(this.Context, BusinessInfo, this.FormOperation, this.Option);
                PlugInProxy.RegisterPlugIn(plugin);
            }
            if (Option != null)
            {
                _hashValues = OperateOptionUtils.GetHash256Signatures(Option);
                if (_hashValues != null && _hashValues.Count > 0)
                {
                    // The compare table is looked up only when at least one signature exists, so a
                    // null or empty signature set leaves hash recording off.
                    _hashTableName = new HashCompareService().GetHashCompareTable(this.Context, info.GetForm().Id);
                }
            }

            // Receives the original option argument, which may be null.
            RegisterWorkflowPlugIn(option);
        }

        protected override ValidateContext CreateValidateContext(bool IgnoreWarning)
        {
            // The context is built over _subBusinessInfo rather than BusinessInfo, at the
            // BeforeSubmit timing point.
            FunctionManage fn = GetFunctionLib(this.Context);
            ValidateContext validateCtx = new ValidateContext(Enum_TimingPoint.BeforeSubmit, _subBusinessInfo, fn, FormOperation.Operation, IgnoreWarning);
            return validateCtx;
        }

        protected override void AddValidators(List<AbstractValidator> validators)
        {
            if (this.BusinessInfo != null)
            {
                Entity entity = this.BusinessInfo.GetEntity(0);
                // The header entity at index 0 must map to a table. Otherwise an
                // ApplicationException naming the form is thrown before any validator is added.
                if (string.IsNullOrEmpty(entity.TableName))
                {
                    String strMsg = ResManager.LoadKDString("表单{0}未定义单据头对应的表，不能保存。请尝试在BOS设计器中定义表名称。", "002002030008005", SubSystemType.BASE);
                    throw new ApplicationException(String.Format(strMsg, this.BusinessInfo.GetForm().Name));
                }
            }

            bool bBillTypeValueSame = true;
            // The flag is passed by reference and may be changed by the call; it chooses between
            // the two validator-building paths below.
            List<BillTypeFieldControl> billTypeFieldControls = ReadBillTypeFieldControls(ref bBillTypeValueSame);//单据属性在多个分录上的权限控制也在这里

            if (bBillTypeValueSame)
            {
                // Groups the controls by FieldKey, ignoring case, and keeps the first of each
                // group. Keys "FQty" and "fqty" therefore yield one entry instead of making
                // ToDictionary throw on a duplicate key.
                Dictionary<string, BillTypeFieldControl> filedDic = billTypeFieldControls.GroupBy(a => { return a.FieldKey; }, StringComparer.OrdinalIgnoreCase).ToDictionary(t => t.Key, v => v.First());
                //字段权限的优化，避免一个FieldKey重复出现
                List<Field> fileds = this.BusinessInfo.GetFieldList();
                foreach (Field item in fileds)
                {
                    // Only fields that have a dynamic property and a non-empty FieldName get
                    // validators.
                    if (item.DynamicProperty != null && !string.IsNullOrEmpty(item.FieldName))
                    {
                        List<AbstractValidator> validatorCollection = BuildFieldValidation(item, filedDic);
                        validators.AddRange(validatorCollection);
                    }
                }
            }
            else
            {
                //不启用单据属性权限控制。
                List<Field> fileds = this.BusinessInfo.GetFieldList();
                foreach (Field item in fileds)
                {
                    if (item.DynamicProperty != null && !string.IsNullOrEmpty(item.FieldName))
                    {
                        validators.AddRange(ReadFieldValidators(item));
                    }
                }
                // Stores the false flag in the options under this key, so later steps can see that
                // the bill-type control path was not used.
                Option.SetVariableValue("bBillTypeValueSame", false);
            }

            int entryCount = this.BusinessInfo.GetEntryCount();
            for (int i = 0; i < entryCount; i++)
            {
                Entity entity = this.BusinessInfo.GetEntity(i);
                // Only entities of the SubEntity type add their own validators here.
                if (entity != null && entity.EntityType == Enum_EntityType.SubEntity)
                {
                    validators.AddRange(entity.GetValidators());
                }
            }
            BillExistValidation billExistValidation = new BillExistValidation();
            validators.Add(billExistValidation.CreateValidator());
            IsPushValidation isPushValidation = new IsPushValidation();
            validators.Add(isPushValidation.CreateValidator());
            // Base validators are appended after all of the above.
            base.AddValidators(validators);
        }

        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            // In validate-only mode, no transaction runs and the unsaved objects become the
            // result's DataObject. OperationResult must be a SaveOperationResult, or the cast
            // throws.
            bool onlyValidate = OperateOptionUtils.GetOnlyValidate(Option);
            if (onlyValidate)
            {
                SaveOperationResult saveOprRs = (SaveOperationResult)this.OperationResult;
                saveOprRs.DataObject = objs;
            }
            else
            {
                base.CallOperatinTransaction(objs);
            }
        }

        protected override BeginOperationTransactionArgs CreateBeginOperationTransactionArgs(DynamicObject[] objs)
        {
            // Bill numbers are updated before the transaction arguments are built, so the
            // arguments carry the final numbers.
            UpdateBillNoWhenSave(objs);
            return base.CreateBeginOperationTransactionArgs(objs);
        }

        protected override void BeforeInvokeFormBusiness(DynamicObject[] objs)
        {
            // Order matters here. Dates and users are set first, then status, then conversion
            // data, which also sets _reserveContext. UpdateSha runs last, so hashes reflect values
            // changed by the earlier steps.
            SetBillDate(objs);
            SetBillStatus(objs, "", false);
            SaveConvertData(objs);
            UpdateSha(objs);
        }

        protected override void BeforeValidateHashSignature(List<ExtendedDataEntity> enumerable)
        {
            // Only stores the list; ValidateHashSignature uses it later inside the transaction.
            _extendedDataEntitys = enumerable;
        }

        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            // Reserve work runs first, using the context SaveConvertData left behind, then
            // signatures are recorded, then the data is written.
            ExecuteReserveServer();

            ValidateHashSignature(objs);
            SaveOperationResult saveOprRs = (SaveOperationResult)this.OperationResult;
            BusinessDataWriter writer = new BusinessDataWriter(this.Context);

            // Attachment forms go through Save, and every other form through SaveBill. Both calls
            // share the current ORM transaction and options.
            if (this.BusinessInfo.GetForm().ElementType == Enum_FormElementType.AttachmentForm)
            {
                saveOprRs.DataObject = writer.Save(objs, this._ormTran, this.Option);
            }
            else
            {
                saveOprRs.DataObject = writer.SaveBill(objs, this._ormTran, this.Option);
            }

            // Queued SQL tasks are committed only when a transaction exists. The cache is cleared
            // afterwards in both cases.
            if (this._ormTran != null)
            {
                this._ormTran.CommitSqlTask();
            }
            ClearCache();
        }

        private void ValidateHashSignature(DynamicObject[] objs)
        {
            if (ObjectUtils.IsNullOrEmpty(_hashTableName))
                return;

            // Signatures are looked up by entity index, which relies on a one-to-one match with
            // objs. When the counts differ, nothing is recorded.
            if (_extendedDataEntitys == null || _extendedDataEntitys.Count != objs.Length)
                return;

            //根据保存的索引取对应的SHA256哈希值，并获取保存成功的哈希值集合
            List<string> hashValues = new List<string>();
            for (int i = 0; i < _extendedDataEntitys.Count; i++)
            {
                // Only entities not loaded from the database that also have a signature count. For
                // entity indexes 0, 1 and 2 with signatures for 0 and 2, where entity 2 came from
                // the database, only the signature for 0 is inserted.
                if (_hashValues.ContainsKey(_extendedDataEntitys[i].DataEntityIndex)
                    && !_extendedDataEntitys[i].DataEntity.DataEntityState.FromDatabase)
                {
                    hashValues.Add(_hashValues[_extendedDataEntitys[i].DataEntityIndex]);
                }
            }
            //保存哈希值到临时表
            if (hashValues.Count > 0)
            {
                new HashCompareService().InsertHashTable(this.Context, _hashTableName, hashValues);
            }
        }

        #region 保存单据日期 和 创建人修改人
        /// <summary>
        /// 设置单据日期（创建日期和修改日期）
        /// </summary>
        /// <param name="objs"></param>
        private void SetBillDate(DynamicObject[] objs)
        {
            // Each of the four field kinds is looked for on header or sub-header entities. If a
            // kind appears more than once, the last match found is used.
            CreateDateField cField = null;
            ModifyDateField mField = null;
            CreaterField cfField = null;
            ModifyerField mfField = null;

            List<Field> allCommonFilds = this.BusinessInfo.GetFieldList().Where(p =>
              (p.Entity is HeadEntity || p.Entity is SubHeadEntity) &&
              (p is CreateDateField || p is CreaterField || p is ModifyDateField || p is ModifyerField)).ToList();

            foreach (var item in allCommonFilds)
            {
                if (item is CreateDateField)
                {
                    cField = (item as CreateDateField);
                }
                else if (item is CreaterField)
                {
                    cfField = (item as CreaterField);
                }
                else if (item is ModifyDateField)
                {
                    mField = (item as ModifyDateField);
                }
                else if (item is ModifyerField)
                {
                    mfField = (item as ModifyerField);
                }
            }

            // One timestamp, taken from the server time service, is shared by every object in the
            // batch.
            DateTime dtNow = GetSysDateTime();
            long currentUserId = this.Context.UserId;

            foreach (DynamicObject obj in objs)
            {
                if (cField != null)
                {
                    DynamicObject cObj = GetHeadObject(cField, obj);
                    if (cObj != null)
                    {
                        DateTime cFieldValue = Convert.ToDateTime(cField.DynamicProperty.GetValue(cObj));
                        // Creation date is filled only when it is empty or DateTime.MinValue; an
                        // existing date is kept.
                        if (ObjectUtils.IsNullOrEmpty(cFieldValue) || (cFieldValue == DateTime.MinValue))     //外网日期控件默认值判断
                        {
                            cField.DynamicProperty.SetValue(cObj, dtNow);
                        }
                    }
                }

                if (cfField != null)
                {
                    DynamicObject cfObj = GetHeadObject(cfField, obj);
                    if (cfObj != null)
                    {
                        var cfFieldValue = Convert.ToInt64(cfField.RefIDDynamicProperty.GetValue(cfObj));
                        // Creator is filled only when its reference id is 0.
                        if (cfFieldValue == 0)
                        {
                            cfField.RefIDDynamicProperty.SetValue(cfObj, currentUserId);
                        }
                    }
                }

                if (mField != null)
                {
                    DynamicObject mObj = GetHeadObject(mField, obj);
                    if (mObj != null)
                    {
                        //H5无法处理off操作，需要特殊处理
                        if (this.Context.ServiceType == WebType.H5)
                        {
                            DateTime mFieldValue = Convert.ToDateTime(mField.DynamicProperty.GetValue(mObj));
                            if (ObjectUtils.IsNullOrEmpty(mFieldValue) || (mFieldValue == DateTime.MinValue)) //外网日期控件默认值判断
                            {
                                mField.DynamicProperty.SetValue(mObj, dtNow);
                            }
                        }
                        else
                        {
                            mField.DynamicProperty.SetValue(mObj, dtNow);
                        }
                    }
                }

                if (mfField != null)
                {
                    DynamicObject mfObj = GetHeadObject(mfField, obj);
                    if (mfObj != null)
                    {
                        var mfFieldValue = Convert.ToInt64(mfField.RefIDDynamicProperty.GetValue(mfObj));
                        // For H5 clients or imports, the modifier is filled only when its id is 0.
                        // Otherwise it is set to the current user whenever it differs.
                        if (this.Context.ServiceType == WebType.H5 || OperateOptionUtils.GetIsFromImport(Option))     //针对导入
                        {
                            if (mfFieldValue == 0)
                            {
                                mfField.RefIDDynamicProperty.SetValue(mfObj, currentUserId);
                            }
                        }
                        else
                        {
                            if (mfFieldValue != currentUserId)
                            {
                                mfField.RefIDDynamicProperty.SetValue(mfObj, currentUserId);
                            }
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Returns obj itself for any entity other than a sub-header. For a sub-header it returns
        /// the first row of its collection, or null when there are no rows, and callers then skip
        /// the field.
        /// </summary>
        private DynamicObject GetHeadObject(Field field, DynamicObject obj)
        {
            DynamicObject tempInfo = obj;
            if (field.Entity is SubHeadEntity)    // 子表头支持！
            {
                DynamicObjectCollection subobjs = field.Entity.DynamicProperty.GetValue(obj) as DynamicObjectCollection;   //取明细子表集合
                if (subobjs != null && subobjs.Count > 0)
                {
                    tempInfo = subobjs[0];
                }
                else
                {
                    tempInfo = null;
                }
            }
            return tempInfo;
        }

        private void UpdateSha(DynamicObject[] objs)
        {
            // Only fields with hashing enabled and a property to hold the hash take part.
            List<Field> shaFields = this.BusinessInfo.GetFieldList().Where(x => x.EnableSha && x.ShaDynamicProperty != null).ToList();
            foreach (DynamicObject obj in objs)
            {
                // Objects that are not dirty keep their stored hashes.
                if (obj.DataEntityState.DataEntityDirty)
                {
                    foreach (Field field in shaFields)
                    {
                        Entity targetEntity = field.Entity;
                        List<DynamicObject> entityObjs = GetAllEntityObj(targetEntity, obj);
                        if (entityObjs != null && entityObjs.Count > 0)
                        {
                            foreach (DynamicObject entityObj in entityObjs)
                            {
                                // The field value is converted to a string, hashed, and written to
                                // the field's hash property on obj. GetAllEntityObj yields at most
                                // one row, so each field is assigned once per object.
                                string val = ObjectUtils.Object2String(field.DynamicProperty.GetValue(entityObj));
                                field.ShaDynamicProperty.SetValue(obj, AesEncrypUtils.GetSha256Hash(val));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A header yields dataObj, and a sub-header its first row when the property exists and has
        /// rows. Any other entity yields null, which UpdateSha skips.
        /// </summary>
        private List<DynamicObject> GetAllEntityObj(Entity targetEntity, DynamicObject dataObj)
        {
            if (targetEntity is HeadEntity)
            {
                return new List<DynamicObject>() { dataObj };
            }
            else if (targetEntity is SubHeadEntity)
            {
                if (!dataObj.DynamicObjectType.Properties.ContainsKey(targetEntity.EntryName))
                {
                    return null;
                }
                DynamicObjectCollection subobjs = dataObj[targetEntity.EntryName] as DynamicObjectCollection;
                if (subobjs != null && subobjs.Count > 0)
                {
                    return new List<DynamicObject>() { subobjs[0] };
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when the value is empty or falls on a different calendar day than dtNow. A
        /// value of 23:59 on the previous day returns true, while an earlier hour on the same day
        /// returns false.
        /// </summary>
        private bool CanUpdateModified(DateTime dtNow, DateTime modifiedDateValue)
        {
            return ObjectUtils.IsNullOrEmpty(modifiedDateValue) || modifiedDateValue.Day != dtNow.Day || modifiedDateValue.Month != dtNow.Month || modifiedDateValue.Year != dtNow.Year;
        }

        private DateTime GetSysDateTime()
        {
            TimeService ts = new TimeService();
            DateTime dtNow = ts.GetSystemDateTime(this.Context);
            return dtNow;
        }
        #endregion

        private void SaveConvertData(DynamicObject[] dataObject)
        {
            // Falls back to BusinessInfo when no sub business info is set.
            BusinessFlowTrackerApply businessFlowTrackerApply = new BusinessFlowTrackerApply(this.Context, (this._subBusinessInfo ?? this.BusinessInfo), this.Option);
            businessFlowTrackerApply.IsReleaseAfterOperation = true;
            businessFlowTrackerApply.NetWorkCtrlResults = this.WB_NetWorkCtrlResults;
            if (this.BFNetworkCtrlRequest == null)
            {
                // The request is created once and stored on the operation, so later steps share
                // the same instance.
                this.BFNetworkCtrlRequest = new BFNetworkCtrlRequest();
            }
            businessFlowTrackerApply.BFNetworkCtrlRequest = this.BFNetworkCtrlRequest;
            businessFlowTrackerApply.Save(dataObject, "Save");
            // Captures the reserve context that ExecuteReserveServer consumes inside the
            // transaction.
            this._reserveContext = businessFlowTrackerApply.ReserveContext;
        }

        private void ExecuteReserveServer()
        {
            // Nothing runs when there is no context or it has no sheets.
            if (this._reserveContext == null || this._reserveContext.Sheets == null)
            {
                return;
            }
            ReserveApply apply = new ReserveApply(Context, _reserveContext);
            apply.Execute();
        }
    }
}
