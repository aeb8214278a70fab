/*
 * Picks and runs the link reservation proxies for the operation named by
 * ReserveContext.CurrWriteBackOpType. AnalysisReserveLinkServiceType looks that operation up on
 * the target form, drops forbidden app business services and sorts the rest by metadata type into
 * convert and release lists. CallReserveOpation then walks each list, writes each service into the
 * shared ReserveContext.ReserveServiceMetaData and builds a matching proxy on that context. Each
 * proxy therefore reads the service that was set just before it.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.BusinessFlow.ReserveLogic;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BusinessService;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
	/// <summary>
	/// 预留工厂
	/// </summary>
	public class ReserveOpationFactory
	{
		/// <summary>
		/// link型预留关系执行类型
		/// </summary>
		private enum ReserveLinkServiceType
		{
			/// <summary>
			/// 转换型
			/// </summary>
			Convert,
			/// <summary>
			/// 释放型
			/// </summary>
			Release,
			/// <summary>
			/// 没有Link预留，只有stock预留
			/// </summary>
			None
		}

		/// <summary>
		/// 预留计算上下文
		/// </summary>
		public ReserveContext ReserveContext { get; set; }

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="reserveContext"></param>
		public ReserveOpationFactory(ReserveContext reserveContext)
		{
			this.ReserveContext = reserveContext;
		}

		/// <summary>
		/// 调用预留处理类
		/// </summary>
		public void CallReserveOpation()
		{

			// 分析预留方案类型(转换/释放)
			Dictionary<ReserveLinkServiceType, List<FormBusinessService>> dicReserveServices = AnalysisReserveLinkServiceType();

			foreach (var item in dicReserveServices)
			{
				foreach (var serviceMeta in item.Value)
				{
					// This must be set before the proxy is built and run, because the proxies cast
					// this shared property to read their filter, fields and flags; the next
					// service then overwrites it.
					this.ReserveContext.ReserveServiceMetaData = serviceMeta;

					AbstractReserveLinkService reserveProxy = null;
					switch (item.Key)
					{
						case ReserveLinkServiceType.Convert:
							{
								reserveProxy = new ReserveLinkConvertPoxy(this.ReserveContext);
							}
							break;
						case ReserveLinkServiceType.Release:
							{
								reserveProxy = new ReserveLinkReleasePoxy(this.ReserveContext);
							}
							break;
					}

					// Analysis never adds the None key, so this check only covers a key that has
					// no proxy.
					if (reserveProxy != null)
					{
						reserveProxy.Do();
					}

					
				}
			}
		}

		/// <summary>
		/// 分析预留关系方案类型(转换型/释放型)
		/// </summary>
		/// <returns></returns>
		private Dictionary<ReserveLinkServiceType, List<FormBusinessService>> AnalysisReserveLinkServiceType()
		{
			Dictionary<ReserveLinkServiceType, List<FormBusinessService>> dicReserveServices = new Dictionary<ReserveLinkServiceType, List<FormBusinessService>>();
			var businessInfo = this.ReserveContext.TargetBusinessInfo;
			Form form = businessInfo.GetForm();
			// The enum value's name is used as the operation key. If the form has no such
			// operation, or the operation has no app services, an empty dictionary is returned and
			// nothing runs.
			FormOperation formOperation = form.GetOperation(this.ReserveContext.CurrWriteBackOpType.ToString());
			if (formOperation == null)
			{
				return dicReserveServices;
			}

			var formBusinessServices = formOperation.AppBusinessService;
			if (formBusinessServices == null)
			{
				return dicReserveServices;
			}

			// 过滤不可用的
			formBusinessServices = formBusinessServices.Where(f => f.IsForbidden == false).ToList();
			// 先取出转换预留关系
			var convertBusinessServices = formBusinessServices.Where(p => p is UpdateReserveLinkBusinessServiceMeta).ToList();

			// 释放预留关系
			var releaseBusinessServices = formBusinessServices.Where(p => p is ReleaseReserveLinkBusinessServiceMeta).ToList();

			// Empty groups are not added, so a form with only release services yields a single
			// Release entry; Convert is added before Release.
			if (!ListUtils.IsEmpty(convertBusinessServices))
			{
				dicReserveServices.Add(ReserveLinkServiceType.Convert, convertBusinessServices);
			}

			if (!ListUtils.IsEmpty(releaseBusinessServices))
			{
				dicReserveServices.Add(ReserveLinkServiceType.Release, releaseBusinessServices);
			}

			return dicReserveServices;
		}
	}
}
