/*
 * Provides workflow-driven operation services and a merger of per-user client control settings.
 * The three operation classes share one pattern: CallOperatinTransaction hands data from the
 * operation Option to a workflow service. It then either publishes that service's result as the
 * operation result or, on success, runs the base transaction, and ExecuteOperatinTransaction is
 * left empty. CancelAssign also writes the converted bill status, operator and date for records
 * without an assignment. UserFormParameterUtil merges a saved and an incoming JSON array of
 * control settings, keyed by control key and UI type.
 */
namespace Kingdee.BOS.App.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;
    using Kingdee.BOS;
    using Kingdee.BOS.App;
    using Kingdee.BOS.BusinessEntity;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.ConvertElement;
    using Kingdee.BOS.Core.Metadata.EntityElement;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Core.Metadata.StatusElement;
    using Kingdee.BOS.Core.Objects.Workflow;
    using Kingdee.BOS.JSON;
    using Kingdee.BOS.Log;
    using Kingdee.BOS.Mobile;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;
    using Kingdee.BOS.Workflow.Contracts;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Aborts process instances through IProcInstService.AbortProcInstWithOutUnAudit, using the ids
    /// read from the Option variable ProcInstIds.
    /// </summary>
    public class AbortProcInst : AbstractOprerationService
    {
        public AbortProcInst(Kingdee.BOS.Context ctx) : base(ctx)
        {
        }

        protected override Kingdee.BOS.Core.DynamicForm.IOperationResult CreateOperationResult()
        {
            Kingdee.BOS.Core.DynamicForm.IOperationResult result = base.CreateOperationResult();
            // Messages from this operation are not displayed with the result.
            result.IsShowMessage = false;
            return result;
        }

        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            string[] procInstIds = base.Option.GetVariableValue<string[]>("ProcInstIds", null);
            IProcInstService service = ServiceHelper.GetService<IProcInstService>();
            Kingdee.BOS.Core.DynamicForm.IOperationResult result = service.AbortProcInstWithOutUnAudit(base.Context, procInstIds, base.Option);
            // The base transaction runs only when all of these hold: the service returned at least
            // one OperateResult, ids were given, and the first result's PKValue equals one of the
            // ids. Contains<object> uses object equality, so a PKValue that is not a string equal
            // to an id counts as no match. Otherwise the service result becomes OperationResult as
            // is; for example, ids {"A1"} with a first PK of "B2" skips the base call.
            if ((((result == null) || ListUtils.IsEmpty<OperateResult>(result.OperateResult)) || ListUtils.IsEmpty<string>(procInstIds)) || !procInstIds.Contains<object>((result.OperateResult.First<OperateResult>().PKValue)))
            {
                this.OperationResult = result;
            }
            else
            {
                base.CallOperatinTransaction(objs);
            }
        }

        /// <summary>
        /// Overridden with an empty body, so this class contributes no work at this step.
        /// </summary>
        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
        }
    }

    /// <summary>
    /// Follows the same flow as AbortProcInst, but calls AbortProcInst on the service. It first
    /// sets procOperationType to 1 in the Option that the service receives along with the ids.
    /// </summary>
    public class AbortWithUnAuditProcInst : AbstractOprerationService
    {
        public AbortWithUnAuditProcInst(Kingdee.BOS.Context ctx) : base(ctx)
        {
        }

        protected override Kingdee.BOS.Core.DynamicForm.IOperationResult CreateOperationResult()
        {
            Kingdee.BOS.Core.DynamicForm.IOperationResult result = base.CreateOperationResult();
            result.IsShowMessage = false;
            return result;
        }

        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            base.Option.SetVariableValue("procOperationType", 1);
            string[] procInstIds = base.Option.GetVariableValue<string[]>("ProcInstIds", null);
            IProcInstService service = ServiceHelper.GetService<IProcInstService>();
            Kingdee.BOS.Core.DynamicForm.IOperationResult result = service.AbortProcInst(base.Context, procInstIds, base.Option);
            if ((((result == null) || ListUtils.IsEmpty<OperateResult>(result.OperateResult)) || ListUtils.IsEmpty<string>(procInstIds)) || !procInstIds.Contains<object>((result.OperateResult.First<OperateResult>().PKValue)))
            {
                this.OperationResult = result;
            }
            else
            {
                base.CallOperatinTransaction(objs);
            }
        }

        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
        }
    }

    /// <summary>
    /// Cancels approval assignments listed in the Option variable WfCancelAssignInfoList through
    /// IApprovalAssignmentService. Then, for records that carry no assignment id, it writes the
    /// converted status into the loaded bills.
    /// </summary>
    public class CancelAssign : AbstractOprerationService
    {
        /// <summary>
        /// Current user loaded by LoadCurrentOperater; it is loaded once per instance and reused
        /// for every bill this operation touches.
        /// </summary>
        private DynamicObject _operater;

        public CancelAssign(Kingdee.BOS.Context ctx) : base(ctx)
        {
        }

        protected override Kingdee.BOS.Core.DynamicForm.IOperationResult CreateOperationResult()
        {
            Kingdee.BOS.Core.DynamicForm.IOperationResult result = base.CreateOperationResult();
            result.IsShowMessage = false;
            return result;
        }

        /// <summary>
        /// Adds the status keys this operation writes to the list of fields to load. These are the
        /// StatusConvertItem's key when the operation parameter is one, and each cancel record's
        /// DocumentStatusFieldKey, or SubmitStatusFieldKey when that is blank. Keys compare
        /// ignoring case and are never added twice; for example, fieldKeys {"FDocumentStatus"} with
        /// records keyed "fdocumentstatus" and "FStatus" gains only "FStatus".
        /// </summary>
        protected override void PreparePropertys(List<string> fieldKeys)
        {
            StatusConvertItem statusItem = base.FormOperation.Parmeter as StatusConvertItem;
            if ((statusItem != null) && !fieldKeys.Contains<string>(statusItem.ConvertStatusKey, StringComparer.OrdinalIgnoreCase))
            {
                fieldKeys.Add(statusItem.ConvertStatusKey);
            }
            WfCancelAssignInfo[] cancelAssignInfoList = base.Option.GetVariableValue<WfCancelAssignInfo[]>("WfCancelAssignInfoList", null);
            if (!ListUtils.IsEmpty<WfCancelAssignInfo>(cancelAssignInfoList))
            {
                Func<WfCancelAssignInfo, string> getStatusFieldKey = m => ObjectUtils.IsNullOrEmptyOrWhiteSpace(m.DocumentStatusFieldKey) ? m.SubmitStatusFieldKey : m.DocumentStatusFieldKey;
                Func<string, bool> isNotBlank = m => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(m);
                IEnumerable<string> statusFieldKeys = cancelAssignInfoList.Select<WfCancelAssignInfo, string>(getStatusFieldKey).Where<string>(isNotBlank).Distinct<string>(StringComparer.OrdinalIgnoreCase);
                statusFieldKeys = statusFieldKeys.Except<string>(fieldKeys, StringComparer.OrdinalIgnoreCase);
                fieldKeys.AddRange(statusFieldKeys);
            }
            base.PreparePropertys(fieldKeys);
        }

        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            // Both values travel in the Option passed to the service below: operation type 2 and
            // the cancel marker.
            base.Option.SetVariableValue("procOperationType", 2);
            base.Option.SetVariableValue("procOperationTypeIsCancel", true);
            WfCancelAssignInfo[] cancelAssignInfoList = base.Option.GetVariableValue<WfCancelAssignInfo[]>("WfCancelAssignInfoList", null);
            IApprovalAssignmentService service = ServiceHelper.GetService<IApprovalAssignmentService>();
            Kingdee.BOS.Core.DynamicForm.IOperationResult result = service.CancelAssign(base.Context, cancelAssignInfoList, base.Option);
            // Falls back to the service result when it is null or empty, or when no entry has
            // SuccessStatus. One successful entry is enough to run the base transaction.
            if ((result == null) || (ListUtils.IsEmpty<OperateResult>(result.OperateResult) || (result.OperateResult.FirstOrDefault<OperateResult>(m => m.SuccessStatus) == null)))
            {
                this.OperationResult = result;
            }
            else
            {
                base.CallOperatinTransaction(objs);
                // Only records whose AssignId is blank or "0" (compared ignoring case) have their
                // bill status rewritten below.
                List<WfCancelAssignInfo> unassignedInfos = cancelAssignInfoList.Where<WfCancelAssignInfo>(m => ObjectUtils.IsNullOrEmptyOrWhiteSpace(m.AssignId) || m.AssignId.EqualsIgnoreCase("0")).ToList<WfCancelAssignInfo>();
                if (!ListUtils.IsEmpty<WfCancelAssignInfo>(unassignedInfos) && !ListUtils.IsEmpty<DynamicObject>(objs))
                {
                    // Every PKValue in the service result is walked, whether or not its entry
                    // succeeded. A PK with no unassigned record, or with no loaded bill, is
                    // skipped.
                    string[] pkValues = result.OperateResult.Select<OperateResult, string>(m => ObjectUtils.Object2String(m.PKValue)).ToArray<string>();
                    foreach (string keyValue in pkValues)
                    {
                        WfCancelAssignInfo wfInfo = unassignedInfos.FirstOrDefault<WfCancelAssignInfo>(m => m.KeyValue.EqualsIgnoreCase(keyValue));
                        if (wfInfo != null)
                        {
                            // The bill's first property, turned into a string, must equal KeyValue
                            // exactly; the record lookup just above ignores case.
                            DynamicObject billData = objs.FirstOrDefault<DynamicObject>(m => (ObjectUtils.Object2String(m[0]) == wfInfo.KeyValue));
                            if (billData != null)
                            {
                                // Uses the same document-then-submit fallback as PreparePropertys,
                                // so the field written is one that was loaded.
                                string statusFieldKey = ObjectUtils.IsNullOrEmptyOrWhiteSpace(wfInfo.DocumentStatusFieldKey) ? wfInfo.SubmitStatusFieldKey : wfInfo.DocumentStatusFieldKey;
                                this.SetBillStatus(billData, statusFieldKey);
                            }
                        }
                    }
                }
            }
        }

        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
        }

        /// <summary>
        /// Loads the current user (Context.UserId) through ViewService.LoadSingle as a
        /// DynamicObject of the user field's referenced type. After the first call the cached
        /// object is kept, whatever field is passed later.
        /// </summary>
        private void LoadCurrentOperater(UserField field)
        {
            if (this._operater == null)
            {
                DynamicObjectType dynamicObjectType = (DynamicObjectType) ((IComplexProperty) field.DynamicProperty).ComplexPropertyType;
                ViewService service = new ViewService();
                this._operater = service.LoadSingle(base.Context, base.Context.UserId, dynamicObjectType);
            }
        }

        /// <summary>
        /// Writes the base class's ConvertItem.ConvertStatusValue into the field named by
        /// statusFieldKey, which the cast expects to be a BillStatusField, then stamps operator and
        /// date. For a field on a SubHeadEntity the value goes into the entity's first row; if
        /// there are no rows, nothing is written.
        /// </summary>
        private void SetBillStatus(DynamicObject dataEntity, string statusFieldKey)
        {
            BillStatusField field = (BillStatusField) base.BusinessInfo.GetField(statusFieldKey);
            if (field != null)
            {
                DynamicObject statusRow = dataEntity;
                if (field.Entity is SubHeadEntity)
                {
                    DynamicObjectCollection entityEntries = (DynamicObjectCollection) field.Entity.DynamicProperty.GetValue(dataEntity);
                    if (entityEntries.Count <= 0)
                    {
                        return;
                    }
                    statusRow = entityEntries[0];
                }
                // Picks the status item whose StatusValue equals the new value. When none matches,
                // item is null and SetOperationInfo changes nothing.
                StatusItem item = field.StatusItems.Where<StatusItem>(m => m.StatusValue == this.ConvertItem.ConvertStatusValue).FirstOrDefault<StatusItem>();
                field.DynamicProperty.SetValue(statusRow, this.ConvertItem.ConvertStatusValue);
                this.SetOperationInfo(dataEntity, item);
            }
        }

        /// <summary>
        /// Sets or clears the operator and operation-date fields named by the status item. When
        /// IsClearOperationKey is true, both are reset. Otherwise the operator field gets the
        /// cached current user plus its id in RefIDDynamicProperty, and the date field gets the
        /// system time from ITimeService.
        /// </summary>
        private void SetOperationInfo(DynamicObject dataEntity, StatusItem item)
        {
            DynamicObject targetRow = dataEntity;
            if (item != null)
            {
                Field field = base.BusinessInfo.GetField(item.OperationerKey);
                if (field is UserField)
                {
                    UserField userField = (UserField) field;
                    if (userField.Entity is SubHeadEntity)
                    {
                        DynamicObjectCollection entityEntries = (DynamicObjectCollection) userField.Entity.DynamicProperty.GetValue(dataEntity);
                        // Sub-head fields are read from the first row. targetRow keeps this row
                        // for the date step unless the date field is on a sub-head of its own.
                        targetRow = entityEntries[0];
                    }
                    if (!item.IsClearOperationKey)
                    {
                        this.LoadCurrentOperater(userField);
                        userField.DynamicProperty.SetValue(targetRow, this._operater);
                        userField.RefIDDynamicProperty.SetValue(targetRow, base.Context.UserId);
                    }
                    else
                    {
                        userField.DynamicProperty.ResetValue(targetRow);
                        userField.RefIDDynamicProperty.ResetValue(targetRow);
                    }
                }
                // The date step runs even when the operator key names no user field.
                Field dateField = base.BusinessInfo.GetField(item.OperationDateKey);
                if (dateField != null)
                {
                    if (dateField.Entity is SubHeadEntity)
                    {
                        DynamicObjectCollection dateEntries = (DynamicObjectCollection) dateField.Entity.DynamicProperty.GetValue(dataEntity);
                        targetRow = dateEntries[0];
                    }
                    if (!item.IsClearOperationKey)
                    {
                        ITimeService service = ServiceHelper.GetService<ITimeService>();
                        DateTime systemDateTime = service.GetSystemDateTime(base.Context);
                        dateField.DynamicProperty.SetValue(targetRow, systemDateTime);
                    }
                    else
                    {
                        dateField.DynamicProperty.ResetValue(targetRow);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Merges the control settings saved for a user with incoming ones. Each setting is a JSON
    /// array: element 0 is the control key, element 2 the UI type ("wpf" when absent), and element
    /// 3 a flag. A flag of "1", or no element 3 at all, counts as flagged.
    /// </summary>
    public class UserFormParameterUtil
    {
        /// <summary>
        /// Appends ar unless newArrary already holds an entry with the same key (case-sensitive)
        /// and the same UI type, with a missing type counting as "wpf". For example, ["k", v,
        /// "Html5"] is added beside ["k", v, "wpf"], but a second ["k", v, "wpf"] is not.
        /// </summary>
        private static void AddNewCtrlSetting(JArray ar, JArray newArrary)
        {
            bool exists = false;
            string controlKey = ar[0].Value<string>();
            string uiType = (ar.Count > 2) ? ar[2].Value<string>() : "wpf";
            foreach (JArray setting in newArrary)
            {
                string settingUiType = (setting.Count > 2) ? setting[2].Value<string>() : "wpf";
                string settingKey = setting[0].Value<string>();
                exists = (settingKey == controlKey) && (settingUiType == uiType);
                if (exists)
                {
                    break;
                }
            }
            if (!exists)
            {
                newArrary.Add(ar);
            }
        }

        /// <summary>
        /// loadsetting is the saved array and sContent the incoming one. Blank saved text returns
        /// sContent untouched, and so does an incoming array of objects. If either text fails to
        /// parse, the result is an empty string.
        /// </summary>
        public static string ConvertClientSetting(Kingdee.BOS.Context ctx, string loadsetting, string sContent)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(loadsetting))
            {
                return sContent;
            }
            try
            {
                JArray savedSettings = null;
                try
                {
                    savedSettings = JArray.Parse(loadsetting);
                }
                catch (Exception exception)
                {
                    Logger.Error("BOS", $"UserFormParameterUtil.ConvertClientSetting is Error. At oldsarry transformer, loadsetting: {loadsetting}, sContent: {sContent}", exception);
                }
                JArray incomingSettings = null;
                try
                {
                    incomingSettings = JArray.Parse(sContent);
                    // An array whose first element is a JObject is not in array-of-arrays form and
                    // is returned unchanged.
                    if ((incomingSettings.Count > 0) && (incomingSettings[0] is JObject))
                    {
                        return sContent;
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error("BOS", $"UserFormParameterUtil.ConvertClientSetting is Error. At oldsarry transformer, loadsetting: {loadsetting}, sContent: {sContent}", exception);
                }
                if ((savedSettings == null) || (incomingSettings == null))
                {
                    return string.Empty;
                }
                JArray newArrary = new JArray();
                List<string> flaggedKeys = new List<string>();
                List<string> seenKeys = new List<string>();
                foreach (JArray setting in incomingSettings)
                {
                    string controlKey = setting[0].Value<string>();
                    string uiType = (setting.Count > 2) ? setting[2].Value<string>() : "";
                    // A "1" or "0" in slot 2 is a flag, not a UI type: it is copied to slot 3, and
                    // slot 2 is refilled with the client default. On a desktop client, ["btn", v,
                    // "1"] becomes ["btn", v, "1", "1"] and then ["btn", v, "wpf", "1"].
                    if ((uiType == "1") || (uiType == "0"))
                    {
                        if (setting.Count == 3)
                        {
                            setting.Add(setting[2]);
                        }
                        else
                        {
                            setting[3] = setting[2];
                        }
                        uiType = "";
                    }
                    // A missing or blank type takes Html5 on mobile clients and wpf otherwise. A
                    // two-element setting has it appended, so ["btn", v] becomes ["btn", v,
                    // "wpf"]; with no flag element, it counts as flagged.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(uiType))
                    {
                        uiType = (ctx.ClientType == ClientType.Mobile) ? "Html5" : "wpf";
                        if (setting.Count == 2)
                        {
                            setting.Add(uiType);
                        }
                        else
                        {
                            setting[2] = uiType;
                        }
                    }
                    uiType = (setting.Count > 2) ? setting[2].Value<string>() : "wpf";
                    bool isFlagged = (setting.Count > 3) ? (setting[3].Value<string>() == "1") : true;
                    // seenKeys records each incoming key once, ignoring case; the second pass uses
                    // it to tell incoming keys from saved-only ones.
                    if (seenKeys.Count<string>(x => x.EqualsIgnoreCase(controlKey)) == 0)
                    {
                        seenKeys.Add(controlKey);
                    }
                    // Only the first flagged entry for a key (exact-case match) is kept; later
                    // flagged entries for that key are dropped.
                    if (isFlagged && !flaggedKeys.Contains(controlKey))
                    {
                        flaggedKeys.Add(controlKey);
                        AddNewCtrlSetting(setting, newArrary);
                    }
                    else if (isFlagged && flaggedKeys.Contains(controlKey))
                    {
                        continue;
                    }
                    else
                    {
                        // An unflagged entry is always added. If saved entries share its key
                        // (ignoring case), those with a different UI type are added after it, so
                        // an unflagged wpf entry brings along a saved Html5 entry for the same
                        // control.
                        List<JToken> savedMatches = savedSettings.Where<JToken>(x => (x as JArray)[0].Value<string>().EqualsIgnoreCase(controlKey)).ToList<JToken>();
                        if ((savedMatches != null) && (savedMatches.Count > 0))
                        {
                            AddNewCtrlSetting(setting, newArrary);
                            foreach (JArray savedSetting in savedMatches)
                            {
                                string savedUiType = (savedSetting.Count > 2) ? savedSetting[2].Value<string>() : "wpf";
                                if (savedUiType != uiType)
                                {
                                    AddNewCtrlSetting(savedSetting, newArrary);
                                }
                            }
                        }
                        else if (!isFlagged)
                        {
                            AddNewCtrlSetting(setting, newArrary);
                        }
                    }
                }
                // Second pass over the saved entries. A key absent from the incoming array keeps
                // only its entries for the other client type: on desktop, a saved-only Html5 entry
                // survives and a saved-only wpf entry is dropped.
                foreach (JArray savedSetting in savedSettings)
                {
                    string savedKey = savedSetting[0].Value<string>();
                    string savedUiType = (savedSetting.Count > 2) ? savedSetting[2].Value<string>() : "wpf";
                    string clientUiType = (ctx.ClientType == ClientType.Mobile) ? "Html5" : "wpf";
                    bool isSavedFlagged = (savedSetting.Count > 3) ? (savedSetting[3].Value<string>() == "1") : true;
                    bool isKeyUnseen = seenKeys.Count<string>(x => x.EqualsIgnoreCase(savedKey)) == 0;
                    if (isKeyUnseen && (savedUiType != clientUiType))
                    {
                        newArrary.Add(savedSetting);
                    }
                    else if ((!isKeyUnseen && (clientUiType == "wpf")) && ((savedUiType != clientUiType) && flaggedKeys.Contains(savedKey)))
                    {
                        // Reached only on a wpf client, for an incoming flagged key whose saved
                        // entry has another UI type. A flagged saved entry is dropped. An
                        // unflagged one is added and its key leaves flaggedKeys, so later saved
                        // entries for that key no longer take this branch.
                        if (isSavedFlagged)
                        {
                            continue;
                        }
                        AddNewCtrlSetting(savedSetting, newArrary);
                        flaggedKeys.Remove(savedKey);
                    }
                }
                // The merged array is serialized back to text as the new settings.
                return KDObjectConverter.SerializeObject(newArrary);
            }
            catch (Exception exception)
            {
                // Any failure while normalizing or merging is logged, and the incoming text is
                // returned as given.
                Logger.Error("BOS", "UserFormParameterUtil.ConvertClientSetting is Error", exception);
            }
            return sContent;
        }
    }
}
