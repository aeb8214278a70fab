/*
 * Builds the network-control request for a write-back and forwards begin and commit calls to
 * BFNetworkCtrlService. For each source bill primary key it creates one record, replacing any
 * objects already on the request. Each record is stamped with the rule, source form, user,
 * machine, session token, server time and a localized operation description. A second begin
 * overload loads the rule and both forms' metadata from a rule id before doing the same, and
 * IsUseBFNWCtrl tells callers whether this mechanism applies.
 */
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.NetworkCtrl
{
    internal class BFNetworkCtrlServiceHelper
    {
        public static void BeginNetworkCtrl(WriteBackEngineContext wbectx, BFNetworkCtrlRequest request, long[] srcPKValues)
        {
            // Missing inputs mean no control is taken; the call returns silently rather than
            // throwing.
            if (wbectx == null || wbectx.SourceBusinessInfo == null || wbectx.TargetBusinessInfo == null || request == null || request.NetworkCtrlObjects == null || srcPKValues == null)
            {
                return;
            }
            // When the write-back type is WriteToDown and the rule's operation is Save, no records
            // are created.
            if (wbectx.CurrWriteBackOpType == WriteBackOpType.WriteToDown
                && StringUtils.EqualsIgnoreCase(wbectx.Rule.OperationNumber, "Save"))
            {
                return;
            }
            string fromFormId = wbectx.SourceBusinessInfo.GetForm().Id;
            string fromFormName = wbectx.SourceBusinessInfo.GetForm().Name.ToString();
            string toFormName = wbectx.TargetBusinessInfo.GetForm().Name.ToString();
            // Cleared so that a reused request holds only this call's bills. Example: keys 1001
            // and 1002 yield two objects with BillID "1001" and "1002".
            request.NetworkCtrlObjects.Clear();
            foreach (long srcPKValue in srcPKValues)
            {
                request.NetworkCtrlObjects.Add(new BFNetworkCtrlObject()
                {
                    BillID = srcPKValue.ToString(),
                    RequstId = request.RequstId,
                    WBRuleId = wbectx.Rule.Id,
                    ObjectTypeId = fromFormId,
                    UserId = (int)wbectx.Context.UserId,
                    ComputerName = wbectx.Context.ComputerName,
                    IP = wbectx.Context.IpAddress,
                    Token = wbectx.Context.ContextId,
                    Time = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(wbectx.Context),
                    OperationDesc = string.Format(ResManager.LoadKDString("反写规则（{0}），执行【{1}】反写【{2}】", "0151515155404000025498", SubSystemType.SL), wbectx.Rule.Name, toFormName, fromFormName),
                });
            }
            BFNetworkCtrlService networkCtrlService = new BFNetworkCtrlService();
            networkCtrlService.BeginNetworkCtrl(wbectx, request);
        }
        public static void CommitNetCtrByUserID(Context ctx)
        {
            if (ctx == null)
            {
                return;
            }
            // A null context is ignored; otherwise every record of the context's user is deleted.
            BFNetworkCtrlService commitNetworkCtrlService = new BFNetworkCtrlService();
            commitNetworkCtrlService.CommitNetCtrByUserID(ctx);
        }
        public static void CommitNetworkCtrl(Context ctx, BFNetworkCtrlRequest bfNetworkCtrlRequest)
        {
            if (ctx == null)
            {
                return;
            }
            BFNetworkCtrlService networkCtrlService = new BFNetworkCtrlService();
            networkCtrlService.CommitNetworkCtrl(ctx, bfNetworkCtrlRequest);
        }
        public static void BeginNetworkCtrl(Context ctx, string ruleId, BFNetworkCtrlRequest request, long[] srcPKValues)
        {
            WriteBackEngineContext wbectx = new WriteBackEngineContext();
            wbectx.Context = ctx;
            MetaDataService metaDataService = new MetaDataService();
            // If the rule cannot be loaded, the forms stay null, so the call below returns without
            // taking any control.
            WriteBackRuleMetadata ruleMetadata = metaDataService.LoadByModelTypeId(ctx, ruleId, 780, true) as WriteBackRuleMetadata;
            if (ruleMetadata != null && ruleMetadata.Rule != null)
            {
                IMetaDataService metaSrv = new MetaDataService();
                wbectx.Rule = ruleMetadata.Rule;
                wbectx.TargetBusinessInfo = (metaSrv.Load(ctx, ruleMetadata.Rule.TargetFormId, true) as FormMetadata).BusinessInfo;
                wbectx.SourceBusinessInfo = (metaSrv.Load(ctx, ruleMetadata.Rule.SourceFormId, true) as FormMetadata).BusinessInfo;
            }
            BeginNetworkCtrl(wbectx, request, srcPKValues);
        }
        public static bool IsUseBFNWCtrl(WBNetWorkCtrlType wbNetWorkCtrlType, BFNetworkCtrlRequest bfNetworkCtrlRequest)
        {
            // True only for the BFNetworkCtrl type with a request whose object list exists, even
            // if that list is empty.
            return wbNetWorkCtrlType == WBNetWorkCtrlType.BFNetworkCtrl && bfNetworkCtrlRequest != null && bfNetworkCtrlRequest.NetworkCtrlObjects != null;
        }
    }
}
