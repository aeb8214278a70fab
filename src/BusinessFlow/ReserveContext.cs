using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
	/// <summary>
	/// 预留上下文
	/// </summary>
	public class ReserveContext
	{
		/// <summary>
		/// 上下文
		/// </summary>
		public Context Context { get; set; }

		/// <summary>
		/// 额外参数
		/// </summary>
		public OperateOption FormOption { get; set; }

		/// <summary>
		/// 目标单据业务信息
		/// </summary>
		public BusinessInfo TargetBusinessInfo { get; set; }

		/// <summary>
		/// 当前单据操作类型
		/// </summary>
		internal WriteBackOpType CurrWriteBackOpType { get; set; }

		/// <summary>
		/// 路由树
		/// </summary>
		public Dictionary<string, RouteTreeNode> RouteTrees { get; set; }

		/// <summary>
		/// 数据索引
		/// </summary>
		public Sheets<Id> Sheets { get; set; }

		/// <summary>
		/// 新增、修改、删除数据集合
		/// </summary>
		public AED<Row<Id>> AEDRows { get; set; }

		/// <summary>
		/// 预留服务元数据
		/// </summary>
		public FormBusinessService ReserveServiceMetaData { get; set; }

		/// <summary>
		/// Only the option is set here; Context, business info, operation type and service metadata
		/// must be assigned before any reserve proxy runs.
		/// </summary>
		public ReserveContext(OperateOption formOption)
		{
			// Passed through unchanged to every reserve service call as the extra parameters.
			FormOption = formOption;
		}
	}
}
