/*
 * Runs the release-type link reservation step for the ReleaseReserveLinkBusinessServiceMeta held
 * in ReserveContext.ReserveServiceMetaData. Do acts only when its ReleaseType is "1". In that case
 * it runs the inherited Do, then passes ConverInfoInWb together with the context's own metadata to
 * IReserveServiceInBusinessFlow.OnReleaseInBusinssFlow. The overrides give the base class the
 * stock-bill flag, the filter, the base quantity field and fixed release and out-stock answers.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow.ReserveLogic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BusinessService;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.BusinessFlow.ReserveLogic
{
	/// <summary>
	/// LINK预留关系-释放事件代理类
	/// </summary>
	public class ReserveLinkReleasePoxy : AbstractReserveLinkService
	{
		public ReserveLinkReleasePoxy(ReserveContext reserveContext)
			: base(reserveContext)
		{
		}

		public override void Do()
		{
			ReleaseReserveLinkBusinessServiceMeta md = this.ReserveContext.ReserveServiceMetaData as ReleaseReserveLinkBusinessServiceMeta;
			// For any other ReleaseType nothing happens, not even the inherited Do.
			if (md.ReleaseType.Equals("1"))
			{
				base.Do();
				BusinessFlowReserveArgs args = new BusinessFlowReserveArgs();

				// 获取预留类型
				args.ReserveServiceMetaData = this.ReserveContext.ReserveServiceMetaData;

				// 单据载体
				args.TargetBusinessInfo = this.ReserveContext.TargetBusinessInfo;

				// 单据转换信息
				args.ConvertRows = ConverInfoInWb;

				// 调用预留接口
				ServiceHelper.GetService<IReserveServiceInBusinessFlow>().OnReleaseInBusinssFlow(this.ReserveContext.Context, args, this.ReserveContext.FormOption);
			}
		}

		protected override bool GetIsStockBill()
		{
			ReleaseReserveLinkBusinessServiceMeta md = this.ReserveContext.ReserveServiceMetaData as ReleaseReserveLinkBusinessServiceMeta;
			return md.IsStockBill;
		}

		protected override Field GetQtyField()
		{
			string formSrcField = string.Empty;
			ReleaseReserveLinkBusinessServiceMeta serviceContext = this.ReserveContext.ReserveServiceMetaData as ReleaseReserveLinkBusinessServiceMeta;
			// Unlike the convert proxy, this looks up BaseQtyField and does no field-map collapse
			// before the lookup.
			Kingdee.BOS.Core.Metadata.FieldElement.Field qtyField = this.ReserveContext.TargetBusinessInfo.GetField(serviceContext.BaseQtyField);
			return qtyField;
		}

		protected override string GetPreCondition()
		{
			ReleaseReserveLinkBusinessServiceMeta md = this.ReserveContext.ReserveServiceMetaData as ReleaseReserveLinkBusinessServiceMeta;
			return md.Filter;
		}

        protected override bool IsRelease()
        {
            // Always returns true, which identifies this proxy as the release variant to the base
            // class.
            return true;
        }

        protected override bool IsOutStock()
        {
            bool isOutStock = false;
            ReleaseReserveLinkBusinessServiceMeta md = this.ReserveContext.ReserveServiceMetaData as ReleaseReserveLinkBusinessServiceMeta;
            // Returns true exactly when ReleaseType is "1", which is the same value that lets Do
            // proceed.
            if (md.ReleaseType == "1")
            {
                isOutStock = true;
            }
            return isOutStock;
        }
    }
}
