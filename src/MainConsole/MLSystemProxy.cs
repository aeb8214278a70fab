/*
 * Filters the main console's detail menu functions for this user type and holds the string
 * identifiers of the platform tree's first-level categories. The proxy drops actions from three
 * excluded subsystems and passes what remains to the permission service, which decides the allowed
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Kingdee.BOS;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.MainConsole
{
	public class MLSystemProxy : SystemMenuProxy
	{
		public MLSystemProxy(Context ctx)
			:base(ctx)
		{
		}

		//按人员类型映射，过滤菜单明细
		protected override List<ObjectPermissionAction> FilterDetailFuncByUserType(List<ObjectPermissionAction> lstObjectAction)
		{
			IPermissionService ipermissionService = ServiceHelper.GetService<IPermissionService>();
			// Actions from the system-settings subsystem, the YDSZ subsystem and subsystem "SET"
			// are removed first, compared case-insensitively, so they can never come back from
			// this override; the remaining actions plus -99L go to GetAllowFuncList, whose result
			// is returned as is.
			return ipermissionService.GetAllowFuncList(Context, (from p in lstObjectAction where !string.Equals(p.SubSystemId, BOS.Core.FormConst.SubSystem_SysSetting, StringComparison.OrdinalIgnoreCase) && !string.Equals(p.SubSystemId, BOS.Core.FormConst.SubSystem_YDSZ, StringComparison.OrdinalIgnoreCase) && !string.Equals(p.SubSystemId, "SET", StringComparison.OrdinalIgnoreCase) select p).ToList(), -99L);
		}
	}

	/// <summary>
	/// Has no access modifier, so it is internal to this assembly; its members are compile-time
	/// constants compared against first-level category identifiers.
	/// </summary>
	class TopClassID
	{
		#region 定义平台树层级第一级的分类标识
		/// <summary>
		///基础管理分类标识
		/// </summary>
		public const string BaseManageTopClassId = "Top60";

		/// <summary>
		///管理中心分类标识
		/// </summary>
		public const string ManageCenterTopClassId = "Topb03d8f1dfed24018806e4c6fb48f4f56";

		/// <summary>
		///业务中心分类标识
		/// </summary>
		public const string OperationCenterTopClassId = "Top6de46c17d89d4a0caf3a4c41f90ea8a3";

		/// <summary>
		///系统管理分类标识
		/// </summary>
		public const string SystemManageTopClassId = "Top45744283f76a455caeb6fc2357ca5130";

		/// <summary>
		///CloudSky(beta)分类标识
		/// </summary>
		public const string CloudSkyTopClassId = "Top5fb37929169733";
		#endregion
	}
}
