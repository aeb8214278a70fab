/*
 * Before a push conversion, begins downstream network control on the selected source bills. It
 * looks up the started downstream network-control settings of the source form and takes the one
 * for the Push operation. It then begins control in one batch call for each distinct selected bill
 * id. If any bill fails to start and the conflict is held by a different user, the results are
 * committed and a business exception with the first non-empty message stops the conversion.
 * Otherwise the results are committed and conversion goes on.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 推单时启动下游网控
    /// </summary>
    public sealed class NetworkCtrlAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 当前上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 源业务对象信息
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 选择的行
        /// </summary>
        [InputProperty]
        public IEnumerable<ListSelectedRow> SelectedRows { get; set; }

        /// <summary>
        /// 主方法
        /// </summary>
        public override void Do()
        {
            this.BeginNetworkCtrl();
        }




        /// <summary>
        /// 推单开始下游网控业务 
        /// </summary>
        private void BeginNetworkCtrl()
        {
            // Selects settings for the source form's metadata id, of the downstream type, whose
            // start flag is '1'.
            var filter = string.Format(" FMetaObjectID = '{0}' and ftype={1}  and FStart = '1'  ", SourceBusinessInfo.GetForm().Id, (int)NetworkCtrlType.Downstream);
            INetworkCtrlService instanceService = ServiceHelper.GetService<INetworkCtrlService>();
            List<NetworkCtrlObject> businessTypeList = instanceService.GetNetCtrlList(Context, filter);

            // A null or empty list means the form has no active downstream control, so nothing is
            // started.
            if (businessTypeList == null || businessTypeList.Count == 0)
            {
                return;
            }

            // Only the first setting whose operation is Push, compared ignoring case, is used;
            // other operations' settings are ignored here.
            var netCtrlObject = businessTypeList.FirstOrDefault(t => t.OperationId.EqualsIgnoreCase("Push"));
            if (netCtrlObject == null)
            {
                return;
            }

            List<NetWorkRunTimeParam> runtimeParams = new List<NetWorkRunTimeParam>();
            // Duplicate primary keys across selected rows are removed, so each bill gets one
            // runtime parameter.
            var billIds = SelectedRows.Select(t => t.PrimaryKeyValue).Distinct().ToArray();
            foreach (var billId in billIds)
            {
                NetWorkRunTimeParam runTimeObj = new NetWorkRunTimeParam();
                runTimeObj.InterID = billId;
                runtimeParams.Add(runTimeObj);
            }

            List<NetworkCtrlResult> networkResultList = instanceService.BatchBeginNetCtrl(Context, netCtrlObject, runtimeParams, false);
            // A failed start counts only when the conflicting user is someone other than the
            // current user. The results are committed on both the failing and the succeeding path.
            if (networkResultList.Any(t => t.StartSuccess == false && (!t.ConflictUserName.EqualsIgnoreCase(Context.UserName))))
            {
                var errorMsg = networkResultList.Where(p => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p.Message))
                    .FirstOrDefault().Message;
                instanceService.BatchCommitNetCtrl(Context, networkResultList);
                throw new KDBusinessException("Convert_NetworkCtrl", errorMsg);
            }
            instanceService.BatchCommitNetCtrl(Context, networkResultList);
        }
    }
}
