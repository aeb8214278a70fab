/*
 * Runs a submit operation on bills. It reads a status-conversion item from the operation's
 * parameter to find the bill status field, may save some bills first, then sets the status and
 * writes the bills. Excute resolves ConvertItem and StatusField before base processing, and
 * PreparePropertys and CallOperatinTransaction depend on them. CallOperatinTransaction decides
 * which bills reach the transaction: bills queued for saving go through SaveTempObjs, and only
 * those that saved without error go on. SaveTempObjs runs a Save operation and merges its
 * failures, errors and interaction requests into this operation's result. BillNoValidatator,
 * placed ahead of the base validators, rejects bills with a blank bill number.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    public class Submit : AbstractOprerationService
    {
        /// <summary>
        /// 单据状态转换项
        /// </summary>
        private StatusConvertItem ConvertItem { get; set; }
        /// <summary>
        /// Bill status field named by ConvertItem.ConvertStatusKey; CallOperatinTransaction reads
        /// each bill's status through its PropertyName.
        /// </summary>
        private BillStatusField StatusField { get; set; }

        public Submit(Context ctx)
            : base(ctx)
        {
        }
        /// <summary>
        /// Resolves ConvertItem and StatusField before base processing; when the form has no field
        /// with the convert key, the current result is returned and no bill is processed.
        /// </summary>
        public override IOperationResult Excute(object[] ids)
        {
            var bizInfo = this.BusinessInfo.GetForm();
            ConvertItem = this.FormOperation.Parmeter as StatusConvertItem;
            StatusField = (BillStatusField)this.BusinessInfo.GetField(ConvertItem.ConvertStatusKey);
            if (StatusField == null)
            {
                return this.OperationResult;
            }
            return base.Excute(ids);
        }

        /// <summary>
        /// Same resolution as the id overload. When this.BusinessInfo is the same object as
        /// _subBusinessInfo, primary keys are assigned to the entities first, using the first
        /// entity's object type for the whole array.
        /// </summary>
        public override IOperationResult Excute(DynamicObject[] dataEntities)
        {
            var bizInfo = this.BusinessInfo.GetForm();
            ConvertItem = this.FormOperation.Parmeter as StatusConvertItem;
            StatusField = (BillStatusField)this.BusinessInfo.GetField(ConvertItem.ConvertStatusKey);
            if (StatusField == null)
            {
                return this.OperationResult;
            }
            if (ReferenceEquals(this.BusinessInfo, this._subBusinessInfo))
            {
                DynamicObjectType dynamicObjectType = dataEntities[0].DynamicObjectType;
                new SequenceReader(this.Context).AutoSetPrimaryKey(dataEntities, dynamicObjectType);
            }
            return base.Excute(dataEntities);
        }

        /// <summary>
        /// 是否需要调保存
        /// </summary>
        /// <returns></returns>
        private bool NeedSave()
        {
            // Only a SubmitExcuteParameter with NeedCallSave set asks for a save; any other
            // parameter, or none, yields false.
            SubmitExcuteParameter operationParameter = OperateOptionUtils.GetOperationParameter(this.Option) as SubmitExcuteParameter;
            return operationParameter != null && operationParameter.NeedCallSave;
        }

        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            List<DynamicObject> dyObjs = new List<DynamicObject>();
            // For the main business info, bills are split by status: queued bills are saved and
            // filtered, and the rest pass through unchanged.
            if (!ReferenceEquals(this.BusinessInfo, this._subBusinessInfo))
            {
                // Bills with status "Z" are queued for saving whatever NeedSave returns.
                IEnumerable<DynamicObject> tempSaveObjs = objs.Where(p => p[this.StatusField.PropertyName].Equals("Z"));
                List<object> tempSaveIds = tempSaveObjs.Select<DynamicObject, object>(p => p["Id"]).ToList<object>();
                if (this.NeedSave())
                {
                    // When a save is requested, "A" and "D" bills join the queue too; no other
                    // status is saved here.
                    List<object> saveIds = objs.Where(p => p[this.StatusField.PropertyName].Equals("A") || p[this.StatusField.PropertyName].Equals("D")).Select(p => p["Id"]).ToList();
                    if (saveIds.Count > 0)
                        tempSaveIds.AddRange(saveIds);
                }
                if (tempSaveIds.Count > 0)
                {
                    var reader = new BusinessDataReader(base.Context);
                    // Queued bills are reloaded from storage by Id, and the reloaded copies, not
                    // the in-memory objects, go to SaveTempObjs.
                    var tempObjs = SaveTempObjs(reader.Load(tempSaveIds.ToArray<object>(), BusinessInfo.GetDynamicObjectType(),true));
                    // When exactly one bill was queued and its save failed, no queued bill is
                    // kept, and because the pass-through step below skips queued Ids, that bill is
                    // not submitted; with two or more queued, those that saved without error still
                    // proceed.
                    if (tempObjs.IsSuccess || tempSaveIds.Count != 1)
                    {
                        // Collects the BillPKID of each validation error so that bills which
                        // failed to save can be excluded; an empty error list gives an empty
                        // array.
                        string[] listErrorIds = ListUtils.IsEmpty<ValidationErrorInfo>(tempObjs.ValidationErrors) ? new string[0] : tempObjs.ValidationErrors.Select<ValidationErrorInfo, string>(m => m.BillPKID).ToArray<string>();
                        if (tempObjs.DataObject != null && tempObjs.DataObject.Length > 0)
                        {
                            // Pairs each input object queued for saving with the reloaded saved
                            // copy by Id and keeps the input object, not the saved one, dropping
                            // any Id that appears in a validation error; saved "A"/"D" objects
                            // pass through this step along with drafts.
                            DynamicObject[] bllRelObjs = objs.Where(p => tempSaveIds.Contains(p["Id"])).SelectMany(p => tempObjs.DataObject, (p, n) => new { p, n }).Where(a => a.p["Id"].ToString() == a.n["Id"].ToString() && !listErrorIds.Contains(a.n["Id"].ToString()))
                              .Select(a => a.p).ToArray();//找到要提交的单据
                            dyObjs.AddRange(bllRelObjs);
                        }
                    }

                }
                 
                
                // Bills not queued for saving are added unchanged, after the saved ones.
                dyObjs.AddRange(objs.Where(p => !tempSaveIds.Contains(p["Id"])).ToArray());
                // When every bill was queued and none saved cleanly, the base transaction is not
                // started.
                if (dyObjs.Count == 0)
                    return;
                
            }
            else if (this.NeedSave())
            {
                // For the sub business info with a save requested, the in-memory objects are saved
                // directly and the result's DataObject array replaces them; if that array is null,
                // an empty array reaches the base transaction.
                SaveOperationResult result = this.SaveTempObjs(objs);
               
                DynamicObject[] tempObjs = result.DataObject;
                if (tempObjs != null)
                {
                    dyObjs = tempObjs.ToList<DynamicObject>();
                }
            }
            else
            {
                dyObjs = objs.ToList<DynamicObject>();
            }
            base.CallOperatinTransaction(dyObjs.ToArray());
        }

        protected override void PreparePropertys(List<string> fieldKeys)
        {
            base.PreparePropertys(fieldKeys);
            // Adds the status field key so the loaded bills carry the status value that
            // CallOperatinTransaction reads.
            if (ConvertItem != null && !string.IsNullOrEmpty(ConvertItem.ConvertStatusKey))
                fieldKeys.Add(ConvertItem.ConvertStatusKey);
        }
        protected SaveOperationResult SaveTempObjs(DynamicObject[] objs)
        {
            // Looks for the form operation with OperationId 8, which the error message below
            // treats as the save operation; a form without it raises ApplicationException.
            FormOperation tempOp = this.BusinessInfo.GetForm().FormOperations.Where<FormOperation>(p => p.OperationId == 8L).FirstOrDefault<FormOperation>();
            if (tempOp == null)
                throw new ApplicationException(string.Format(Kingdee.BOS.Resource.ResManager.LoadKDString("表单'{0}'未定义保存操作，不能保存。", "002002030002119", SubSystemType.BOS, new object[0]), this.BusinessInfo.GetForm().Name));
            var save = new Save(this.Context);
            // The BOS validate flag is set on a copy made by ObjectUtils.CreateCopy, so
            // this.Option is not given that flag.
            OperateOption option = (OperateOption)ObjectUtils.CreateCopy(this.Option);
            OperateOptionUtils.SetBOSValidateFlag(option, true);
            save.Initialize(this.BusinessInfo, tempOp.Operation, option);
            SaveOperationResult tempObjs = (SaveOperationResult)save.Excute(objs);
            // An interaction request cannot be answered for a batch. With more than one bill, each
            // returned bill not in SuccessDataEnity gets a fatal "Interact" error carrying the
            // interaction's SimpleMessage, or a localized fallback when that message is blank.
            // With no returned bills, a single error with an empty bill Id is added.
            if (tempObjs.InteractionContext != null)
            {
                if (objs.Count<DynamicObject>() > 1)
                {
                    this.OperationResult.IsSuccess = false;
                    if (tempObjs.DataObject != null)
                    {
                        List<DynamicObject> blockedObjs = tempObjs.DataObject.Except<DynamicObject>(tempObjs.SuccessDataEnity).ToList<DynamicObject>();
                        foreach (DynamicObject objBill in blockedObjs)
                            tempObjs.ValidationErrors.Add(new ValidationErrorInfo("", objBill["Id"].ToString(), 0, 0, "Interact", tempObjs.InteractionContext.SimpleMessage.IsNullOrEmptyOrWhiteSpace() ? Kingdee.BOS.Resource.ResManager.LoadKDString("操作不允许交互，失败", "002002030028190", SubSystemType.BOS, new object[0]) : tempObjs.InteractionContext.SimpleMessage, "", ErrorLevel.FatalError));
                    }
                    else
                        tempObjs.ValidationErrors.Add(new ValidationErrorInfo("", "", 0, 0, "Interact", tempObjs.InteractionContext.SimpleMessage.IsNullOrEmptyOrWhiteSpace() ? Kingdee.BOS.Resource.ResManager.LoadKDString("操作不允许交互，失败", "002002030028190", SubSystemType.BOS, new object[0]) : tempObjs.InteractionContext.SimpleMessage, "", ErrorLevel.FatalError));
                }
                else
                {
                    // With one bill or none, the interaction and its sponsor are passed to this
                    // operation's InteractionResult so the caller can answer it, and the operation
                    // is marked failed.
                    this.InteractionResult.InteractionContext = tempObjs.InteractionContext;
                    this.InteractionResult.Sponsor = tempObjs.Sponsor;
                    this.OperationResult.IsSuccess = false;
                }
            }
            // Only failed operate results are copied into this result, but every validation error
            // is; CallOperatinTransaction filters bills by these errors' BillPKID.
            foreach (OperateResult operateResult in (Collection<OperateResult>)tempObjs.OperateResult)
            {
                if (!operateResult.SuccessStatus)
                    ((Collection<OperateResult>)this.OperationResult.OperateResult).Add(operateResult);
            }
            foreach (ValidationErrorInfo validationErrorInfo in tempObjs.ValidationErrors)
                this.OperationResult.ValidationErrors.Add(validationErrorInfo);
            return tempObjs;
        }

        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            // Sets the bill status on the objects before writing, so the stored data carries it;
            // BusinessDataWriter then saves them with this operation's option.
            this.SetBillStatus(objs, "", false);
            BusinessDataWriter businessDataWriter = new BusinessDataWriter(this.Context);
            businessDataWriter.Save(this.BusinessInfo, objs, this.Option);
        }

        protected override void AddValidators(List<AbstractValidator> validators)
        {
            // The bill number check is added before the base validators.
            this.InjectionValidators(validators);
            base.AddValidators(validators);
        }
        private void InjectionValidators(List<AbstractValidator> validators)
        {
            Field billNoField = BusinessInfo.GetBillNoField();
            // Added only when the form has a bill number field with a non-blank FieldName; it
            // always validates and is keyed to the first entry in Entrys.
            if (billNoField != null && !billNoField.FieldName.IsNullOrEmptyOrWhiteSpace())
                validators.Add(new BillNoValidatator()
                {
                    AlwaysValidate = true,
                    EntityKey = this.BusinessInfo.Entrys[0].Key
                });
        }
    }

    /// <summary>单据编号不能为空校验</summary>
    public class BillNoValidatator : AbstractValidator
    {
        /// <summary>
        /// Adds one fatal "E50" error for each entity whose bill number is null, empty or
        /// whitespace. The title is prefixed with the operation name when one resolves; for
        /// example, operation name "Submit" and root Id 1001 give "Submit：1001".
        /// </summary>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            Field billNoField = validateContext.BusinessInfo.GetBillNoField();
            string opname = "";
            if (!validateContext.OperationNumber.IsNullOrEmpty())
            {
                FormOperation operation = validateContext.BusinessInfo.GetForm().GetOperation(validateContext.OperationNumber);
                if (operation != null)
                    opname = (string)operation.OperationName;
            }
            // Without a bill number field or any entities there is nothing to check, and no error
            // is added.
            if (billNoField == null || dataEntities == null)
                return;
            foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
            {
                // Convert.ToString turns a null value into an empty string, which the blank check
                // then flags.
                string billNo = System.Convert.ToString(billNoField.DynamicProperty.GetValue(extendedDataEntity.DataEntity));
                string title = !opname.IsNullOrEmptyOrWhiteSpace() ? opname + "：" + this.GetBillPKId(extendedDataEntity) : this.GetBillPKId(extendedDataEntity);
                if (string.IsNullOrWhiteSpace(billNo))
                    validateContext.AddError(extendedDataEntity, new ValidationErrorInfo(Kingdee.BOS.Resource.ResManager.LoadKDString("单据编号", "002002030008011", SubSystemType.BOS, new object[0]), System.Convert.ToString(extendedDataEntity["Id"]), extendedDataEntity.DataEntityIndex, extendedDataEntity.RowIndex, "E50", Kingdee.BOS.Resource.ResManager.LoadKDString("单据编号不能为空，请保存生成单据编号后再提交", "002002030008014", SubSystemType.BOS, new object[0]), title, ErrorLevel.FatalError));
            }
        }
        /// <summary>
        /// Walks the Parent chain up to the root object so that entry rows report the bill's Id; a
        /// root with a null Id gives an empty string.
        /// </summary>
        private string GetBillPKId(ExtendedDataEntity row)
        {
            DynamicObject dataEntity = row.DataEntity;
            while (dataEntity.Parent != null)
                dataEntity = dataEntity.Parent as DynamicObject;
            return dataEntity["Id"] == null ? string.Empty : dataEntity["Id"].ToString();
        }
    }
}
