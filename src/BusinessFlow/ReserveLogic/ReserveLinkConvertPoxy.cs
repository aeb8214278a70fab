/*
 * Runs the convert-type link reservation step for the UpdateReserveLinkBusinessServiceMeta held in
 * ReserveContext.ReserveServiceMetaData. Do stops early when the MFG_PLNParam parameter
 * IsEnableReserve reads 0. Otherwise it runs the inherited Do and then makes two calls to
 * IReserveServiceInBusinessFlow: a release for the rows from GetConvertDeleteInfoInWb, then a
 * convert for ConverInfoInWb. The overrides give the base class the stock-bill flag, the filter
 * and the quantity field, each read by casting the shared service metadata.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow.ReserveLogic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BusinessService;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.BusinessFlow.ReserveLogic
{
	/// <summary>
	/// Link预留-转换事件代理类
	/// </summary>
	public class ReserveLinkConvertPoxy : AbstractReserveLinkService
	{
		public ReserveLinkConvertPoxy(ReserveContext reserveContext)
			: base(reserveContext)
		{
		}

		public override void Do()
		{
            // 判断是否启用预留功能
            object paraValue = ServiceHelper.GetService<ISystemParameterService>()
                .GetParamter(ReserveContext.Context, 0, 0, "MFG_PLNParam", "IsEnableReserve");
            // A null parameter value does not stop the work; only a stored value that converts to
            // 0 skips it.
            if (paraValue != null && Convert.ToInt32(paraValue) == 0)
            {
                return;
            }

			// The inherited Do runs first, before either reserve call reads
			// GetConvertDeleteInfoInWb or ConverInfoInWb.
			base.Do();
            // 调用：释放预留关系（被删除预留链关系）
            CallReserveReleaseAction();

            // Deleted links are released before this convert call, and both calls pass the same
            // shared context and option.
            CallReserveConvertAction();
		}

        /// <summary>
        /// 调用：释放预留关系（被删除预留链关系）
        /// </summary>
        private void CallReserveReleaseAction()
        {
            List<BusinessFlowConvertInfo> convertInfoInWbDelete = GetConvertDeleteInfoInWb();
            // With no deleted-link rows only the release call is skipped; Do still goes on to the
            // convert call.
            if (ListUtils.IsEmpty<BusinessFlowConvertInfo>(convertInfoInWbDelete))
            {
                return;
            }

            BusinessFlowReserveArgs args = new BusinessFlowReserveArgs();
            // A new release metadata object is built here instead of using the one in the context,
            // with ReleaseType "0" and this proxy's stock-bill flag.
            ReleaseReserveLinkBusinessServiceMeta item = new ReleaseReserveLinkBusinessServiceMeta();
            item.ReleaseType = "0";
            item.IsStockBill = this.IsStockBill;

            // 获取释放预留类型
            args.ReserveServiceMetaData = item;

            // 单据载体
            args.TargetBusinessInfo = this.ReserveContext.TargetBusinessInfo;

            // 单据转换信息
            args.ConvertRows = convertInfoInWbDelete;
            // Marks this release as happening inside a conversion; the release proxy's own call
            // leaves this flag unset.
            args.IsReleaseReserveInConvert = true;

            // 调用预留接口
            ServiceHelper.GetService<IReserveServiceInBusinessFlow>().OnReleaseInBusinssFlow(this.ReserveContext.Context, args, this.ReserveContext.FormOption);
        }

        /// <summary>
        /// 调用：下推预留关系
        /// </summary>
        private void CallReserveConvertAction()
        {
            BusinessFlowReserveArgs args = new BusinessFlowReserveArgs();

            // 获取预留类型
            args.ReserveServiceMetaData = this.ReserveContext.ReserveServiceMetaData;

            // 单据载体
            args.TargetBusinessInfo = this.ReserveContext.TargetBusinessInfo;

            // 单据转换信息
            args.ConvertRows = ConverInfoInWb;

            // 调用预留接口
            ServiceHelper.GetService<IReserveServiceInBusinessFlow>().OnConvertInBusinssFlow(this.ReserveContext.Context, args, this.ReserveContext.FormOption);
        }

        protected override bool GetIsStockBill()
        {
            UpdateReserveLinkBusinessServiceMeta md = this.ReserveContext.ReserveServiceMetaData as UpdateReserveLinkBusinessServiceMeta;
            return md.IsStockBill;
        }

        protected override Field GetQtyField()
        {
            string formSrcField = string.Empty;
            UpdateReserveLinkBusinessServiceMeta serviceContext = this.ReserveContext.ReserveServiceMetaData as UpdateReserveLinkBusinessServiceMeta;
            // CollapseFieldMap is called before BaseSupplyQtyField is read, and the field name is
            // then resolved on the target bill's BusinessInfo.
            serviceContext.CollapseFieldMap();
            formSrcField = serviceContext.BaseSupplyQtyField;
            Field qtyField = this.ReserveContext.TargetBusinessInfo.GetField(formSrcField);
            return qtyField;
        }

        protected override string GetPreCondition()
        {
            UpdateReserveLinkBusinessServiceMeta md = this.ReserveContext.ReserveServiceMetaData as UpdateReserveLinkBusinessServiceMeta;
            return md.Filter;
        }
    }
}
