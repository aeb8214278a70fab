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
    /// Stops process instances through IProcInstService.AbortProcInstWithOutUnAudit, so no unaudit
    /// is requested here. The bill transaction runs only when the service reports a result for one
    /// of the requested instances.
    /// </summary>
    public class AbortProcInst : AbstractOprerationService
    {
        public AbortProcInst(Kingdee.BOS.Context ctx) : base(ctx)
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
            string[] procInstIds = base.Option.GetVariableValue<string[]>("ProcInstIds", null);
            IProcInstService service = ServiceHelper.GetService<IProcInstService>();
            Kingdee.BOS.Core.DynamicForm.IOperationResult result = service.AbortProcInstWithOutUnAudit(base.Context, procInstIds, base.Option);
            // The base transaction is skipped when there is no result, no ids were given, or the
            // first result's PKValue is not among the requested ids. In those cases the service's
            // own result becomes the operation result.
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
        /// Left empty so that the base transaction has no per-bill work of its own. The abort
        /// itself happens through the service call above.
        /// </summary>
        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
        }
    }

    /// <summary>
    /// Same flow as AbortProcInst, but it calls AbortProcInst on the service and marks
    /// procOperationType as 1 on the option.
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
            // Set before the service call so that the service can read it from the same option
            // object.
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
    /// Cancels approval assignments through IApprovalAssignmentService. For entries without an
    /// assignment id, it also writes the convert status and the operator and date fields onto the
    /// matching bills.
    /// </summary>
    public class CancelAssign : AbstractOprerationService
    {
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
        /// Adds every status field key that CancelAssign may write, so that the loaded bills carry
        /// these properties. Keys are compared ignoring case and are never added twice.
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
                // DocumentStatusFieldKey wins. SubmitStatusFieldKey is used only when it is blank.
                // The same choice is repeated when the status is written.
                Func<WfCancelAssignInfo, string> func = m => ObjectUtils.IsNullOrEmptyOrWhiteSpace(m.DocumentStatusFieldKey) ? m.SubmitStatusFieldKey : m.DocumentStatusFieldKey;
                Func<string, bool> predicate = m => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(m);
                IEnumerable<string> first = cancelAssignInfoList.Select<WfCancelAssignInfo, string>(func).Where<string>(predicate).Distinct<string>(StringComparer.OrdinalIgnoreCase);
                first = first.Except<string>(fieldKeys, StringComparer.OrdinalIgnoreCase);
                fieldKeys.AddRange(first);
            }
            base.PreparePropertys(fieldKeys);
        }

        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            // These flags must be on the option before the service runs, because the same option
            // is passed into CancelAssign.
            base.Option.SetVariableValue("procOperationType", 2);
            base.Option.SetVariableValue("procOperationTypeIsCancel", true);
            WfCancelAssignInfo[] cancelAssignInfoList = base.Option.GetVariableValue<WfCancelAssignInfo[]>("WfCancelAssignInfoList", null);
            IApprovalAssignmentService service = ServiceHelper.GetService<IApprovalAssignmentService>();
            Kingdee.BOS.Core.DynamicForm.IOperationResult result = service.CancelAssign(base.Context, cancelAssignInfoList, base.Option);
            // The bill transaction runs only if at least one result has SuccessStatus true.
            // Otherwise the service result is returned as is.
            if ((result == null) || (ListUtils.IsEmpty<OperateResult>(result.OperateResult) || (result.OperateResult.FirstOrDefault<OperateResult>(m => m.SuccessStatus) == null)))
            {
                this.OperationResult = result;
            }
            else
            {
                base.CallOperatinTransaction(objs);
                // Only entries whose AssignId is blank or "0" get their bill status set here.
                // Every other entry is left to the service alone.
                List<WfCancelAssignInfo> list = cancelAssignInfoList.Where<WfCancelAssignInfo>(m => ObjectUtils.IsNullOrEmptyOrWhiteSpace(m.AssignId) || m.AssignId.EqualsIgnoreCase("0")).ToList<WfCancelAssignInfo>();
                if (!ListUtils.IsEmpty<WfCancelAssignInfo>(list) && !ListUtils.IsEmpty<DynamicObject>(objs))
                {
                    // Walks every returned PKValue, not just the successful ones. Each one is
                    // matched to an entry by KeyValue, ignoring case.
                    string[] keyvalus = result.OperateResult.Select<OperateResult, string>(m => ObjectUtils.Object2String(m.PKValue)).ToArray<string>();
                    foreach (string id in keyvalus)
                    {
                        string keyValue = id;
                        WfCancelAssignInfo wfInfo = list.FirstOrDefault<WfCancelAssignInfo>(m => m.KeyValue.EqualsIgnoreCase(keyValue));
                        if (wfInfo != null)
                        {
                            // The bill is found by comparing its first property, as a string, with
                            // KeyValue. This comparison is case-sensitive, unlike the one above.
                            DynamicObject billData = objs.FirstOrDefault<DynamicObject>(m => (ObjectUtils.Object2String(m[0]) == wfInfo.KeyValue));
                            if (billData != null)
                            {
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
        /// Caches the current user object. It is loaded once per service instance and reused for
        /// every bill.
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
        /// Writes ConvertItem.ConvertStatusValue into the status field. Nothing happens when the
        /// key names no field. A sub-head entity with no rows is skipped entirely, including the
        /// operator update.
        /// </summary>
        private void SetBillStatus(DynamicObject dataEntity, string statusFieldKey)
        {
            BillStatusField field = (BillStatusField) base.BusinessInfo.GetField(statusFieldKey);
            if (field != null)
            {
                DynamicObject dynamicObject = dataEntity;
                if (field.Entity is SubHeadEntity)
                {
                    DynamicObjectCollection entityEntries = (DynamicObjectCollection) field.Entity.DynamicProperty.GetValue(dataEntity);
                    if (entityEntries.Count <= 0)
                    {
                        return;
                    }
                    dynamicObject = entityEntries[0];
                }
                // The status item is looked up before the value is set, so its operator and date
                // keys can be applied. When no item matches, the status is still written and
                // SetOperationInfo does nothing.
                StatusItem item = field.StatusItems.Where<StatusItem>(m => m.StatusValue == this.ConvertItem.ConvertStatusValue).FirstOrDefault<StatusItem>();
                field.DynamicProperty.SetValue(dynamicObject, this.ConvertItem.ConvertStatusValue);
                this.SetOperationInfo(dataEntity, item);
            }
        }

        /// <summary>
        /// When IsClearOperationKey is true, the operator and date fields are reset. Otherwise they
        /// are filled with the current user and the server time. A field on a sub-head entity is
        /// written to that entity's first row.
        /// </summary>
        private void SetOperationInfo(DynamicObject dataEntity, StatusItem item)
        {
            DynamicObject dynamicObject = dataEntity;
            if (item != null)
            {
                Field field = base.BusinessInfo.GetField(item.OperationerKey);
                if (field is UserField)
                {
                    UserField field2 = (UserField) field;
                    if (field2.Entity is SubHeadEntity)
                    {
                        DynamicObjectCollection entityEntries = (DynamicObjectCollection) field2.Entity.DynamicProperty.GetValue(dataEntity);
                        dynamicObject = entityEntries[0];
                    }
                    if (!item.IsClearOperationKey)
                    {
                        this.LoadCurrentOperater(field2);
                        // Both the user object and its reference id are written, so the two stay
                        // consistent.
                        field2.DynamicProperty.SetValue(dynamicObject, this._operater);
                        field2.RefIDDynamicProperty.SetValue(dynamicObject, base.Context.UserId);
                    }
                    else
                    {
                        field2.DynamicProperty.ResetValue(dynamicObject);
                        field2.RefIDDynamicProperty.ResetValue(dynamicObject);
                    }
                }
                Field field3 = base.BusinessInfo.GetField(item.OperationDateKey);
                if (field3 != null)
                {
                    if (field3.Entity is SubHeadEntity)
                    {
                        DynamicObjectCollection objects2 = (DynamicObjectCollection) field3.Entity.DynamicProperty.GetValue(dataEntity);
                        dynamicObject = objects2[0];
                    }
                    if (!item.IsClearOperationKey)
                    {
                        // Server time is used, so the stamp does not depend on the client clock.
                        ITimeService service = ServiceHelper.GetService<ITimeService>();
                        DateTime systemDateTime = service.GetSystemDateTime(base.Context);
                        field3.DynamicProperty.SetValue(dynamicObject, systemDateTime);
                    }
                    else
                    {
                        field3.DynamicProperty.ResetValue(dynamicObject);
                    }
                }
            }
        }
    }

    public class UserFormParameterUtil
    {
        /// <summary>
        /// Appends ar only when newArrary has no entry with the same control key, at index 0, and
        /// the same UI type, at index 2. A missing UI type counts as "wpf", so the first pair wins.
        /// </summary>
        private static void AddNewCtrlSetting(JArray ar, JArray newArrary)
        {
            bool flag = false;
            string strA = ar[0].Value<string>();
            string uiType = (ar.Count > 2) ? ar[2].Value<string>() : "wpf";
            foreach (JArray array3 in newArrary)
            {
                string str3 = (array3.Count > 2) ? array3[2].Value<string>() : "wpf";
                string str4 = array3[0].Value<string>();
                flag = (str4 == strA) && (str3 == uiType);
                if (flag)
                {
                    break;
                }
            }
            if (!flag)
            {
                newArrary.Add(ar);
            }
        }

        /// <summary>
        /// Merges the saved setting, loadsetting, into the incoming one, sContent. Each entry is an
        /// array of the form [key, value, uiType?, flag?]. If loadsetting is blank, or sContent is
        /// already an array of objects, sContent is returned unchanged. If either one fails to
        /// parse, an empty string is returned. Any other error returns sContent.
        /// </summary>
        public static string ConvertClientSetting(Kingdee.BOS.Context ctx, string loadsetting, string sContent)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(loadsetting))
            {
                return sContent;
            }
            try
            {
                JArray array = null;
                try
                {
                    array = JArray.Parse(loadsetting);
                }
                catch (Exception exception)
                {
                    Logger.Error("BOS", $"UserFormParameterUtil.ConvertClientSetting is Error. At oldsarry transformer, loadsetting: {loadsetting}, sContent: {sContent}", exception);
                }
                JArray l = null;
                try
                {
                    l = JArray.Parse(sContent);
                    if ((l.Count > 0) && (l[0] is JObject))
                    {
                        return sContent;
                    }
                }
                catch (Exception exception2)
                {
                    Logger.Error("BOS", $"UserFormParameterUtil.ConvertClientSetting is Error. At oldsarry transformer, loadsetting: {loadsetting}, sContent: {sContent}", exception2);
                }
                if ((array == null) || (l == null))
                {
                    return string.Empty;
                }
                JArray newArrary = new JArray();
                List<string> source = new List<string>();
                List<string> list3 = new List<string>();
                foreach (JArray array3 in l)
                {
                    Func<JToken, bool> predicate = null;
                    string controlKey = array3[0].Value<string>();
                    string uiType = (array3.Count > 2) ? array3[2].Value<string>() : "";
                    // A legacy UI type of "1" or "0" is really the flag. It is moved to index 3,
                    // and the UI type is then filled from the client type. For example,
                    // ["k","v","1"] becomes ["k","v","wpf","1"] on a desktop client.
                    if ((uiType == "1") || (uiType == "0"))
                    {
                        if (array3.Count == 3)
                        {
                            array3.Add(array3[2]);
                        }
                        else
                        {
                            array3[3] = array3[2];
                        }
                        uiType = "";
                    }
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(uiType))
                    {
                        uiType = (ctx.ClientType == ClientType.Mobile) ? "Html5" : "wpf";
                        if (array3.Count == 2)
                        {
                            array3.Add(uiType);
                        }
                        else
                        {
                            array3[2] = uiType;
                        }
                    }
                    // Read again because the branch above may have rewritten index 2. A missing
                    // flag counts as "1".
                    uiType = (array3.Count > 2) ? array3[2].Value<string>() : "wpf";
                    bool flag = (array3.Count > 3) ? (array3[3].Value<string>() == "1") : true;
                    // Records every control key seen in sContent, ignoring case. The second pass
                    // over the saved settings uses this list.
                    if (list3.Count<string>(x => x.EqualsIgnoreCase(controlKey)) == 0)
                    {
                        list3.Add(controlKey);
                    }
                    // Only the first flagged entry for a key is kept, and any later flagged
                    // duplicates are dropped. This list is case-sensitive, unlike the list above.
                    if (flag && !source.Contains(controlKey))
                    {
                        source.Add(controlKey);
                        AddNewCtrlSetting(array3, newArrary);
                    }
                    else if (flag && source.Contains(controlKey))
                    {
                        continue;
                    }
                    else
                    {
                        // For an unflagged entry whose key also appears in the saved settings, the
                        // entry is kept, together with the saved entries for other UI types.
                        JArray array5 = array;
                        if (predicate == null)
                        {
                            predicate = x => (x as JArray)[0].Value<string>().EqualsIgnoreCase(controlKey);
                        }
                        List<JToken> list = array5.Where<JToken>(predicate).ToList<JToken>();
                        if ((list != null) && (list.Count > 0))
                        {
                            AddNewCtrlSetting(array3, newArrary);
                            foreach (JArray array6 in list)
                            {
                                string strA = (array6.Count > 2) ? array6[2].Value<string>() : "wpf";
                                if (strA != uiType)
                                {
                                    AddNewCtrlSetting(array6, newArrary);
                                }
                            }
                        }
                        else if (!flag)
                        {
                            AddNewCtrlSetting(array3, newArrary);
                        }
                    }
                }
                // Saved entries are now added back. An entry whose key was absent from sContent is
                // restored only if it belongs to a different UI type than the current client. On a
                // "wpf" client, an unflagged entry for another UI type is also restored, and its
                // key is then removed from the list.
                foreach (JArray array7 in array)
                {
                    string str4 = array7[0].Value<string>();
                    string str5 = (array7.Count > 2) ? array7[2].Value<string>() : "wpf";
                    string str6 = (ctx.ClientType == ClientType.Mobile) ? "Html5" : "wpf";
                    bool flag2 = (array7.Count > 3) ? (array7[3].Value<string>() == "1") : true;
                    bool flag3 = list3.Count<string>(x => x.EqualsIgnoreCase(str4)) == 0;
                    if (flag3 && (str5 != str6))
                    {
                        newArrary.Add(array7);
                    }
                    else if ((!flag3 && (str6 == "wpf")) && ((str5 != str6) && source.Contains(str4)))
                    {
                        if (flag2)
                        {
                            continue;
                        }
                        AddNewCtrlSetting(array7, newArrary);
                        source.Remove(str4);
                    }
                }
                return KDObjectConverter.SerializeObject(newArrary);
            }
            catch (Exception exception3)
            {
                Logger.Error("BOS", "UserFormParameterUtil.ConvertClientSetting is Error", exception3);
            }
            return sContent;
        }
    }
}
