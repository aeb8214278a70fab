/*
 * Wraps a report's service plugins behind one object. The constructor reads the report form,
 * builds the enabled plugin and wraps it in SysReportServicePlugInProxy. Initialize must then hand
 * the context and business info to the plugins before any query. Every query and cleanup method
 * only forwards to the proxy, using the filter or parameter stored at construction or replaced by
 * SetParameter.
 */
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Apm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.Core.Report
{
    /// <summary>
	/// 报表管理
	/// </summary>
	[Serializable]
    public class SysReport : AppServerObject
	{
		/// <summary>
		/// 报表插件外层代理，统一处理插件调用异常
		/// </summary>
		internal SysReportServicePlugInProxy PlugInProxy { get; private set; }
        /// <summary>
        /// 业务实体信息
        /// </summary>
        private BusinessInfo _businessInfo;
		/// <summary>
		/// 过滤信息参数
		/// </summary>
		private IRptParams _filter;
		/// <summary>
		/// 报表服务参数
		/// </summary>
		private ReportServiceParameter _parameter;
		/// <summary>
		/// 插件注册列表
		/// </summary>
		private List<AbstractSysReportServicePlugIn> _plugInList;
		/// <summary>
		/// 运行时间点
		/// </summary>
		public TimeSpan BeginTimeSpan { get; set; }
		public SysReport(ReportServiceParameter parameter) : base(parameter.Context)
		{
            _parameter = parameter;
            _businessInfo = parameter.BusinessInfo;
            _filter = parameter.RptFilterParams;
            // Records the construction moment as a TimeSpan built from the ticks of DateTime.Now.
            BeginTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            SysReportForm metaData = _businessInfo.GetForm() as SysReportForm;
			// Instances are usable only when the form is a SysReportForm. Otherwise the
			// constructor returns here, _plugInList and PlugInProxy stay null, and Initialize and
			// the query methods dereference them.
			if (metaData == null)
			{
				return;
			}
			_plugInList = CreateSysReportServicePlugIns(metaData.SysReportServicePlugins);
            // An empty list, meaning no enabled plugin could be created, raises a business
            // exception asking for a data source plugin to be configured.
            if (_plugInList.Count == 0)
            {
                throw new KDBusinessException("B", ResManager.LoadKDString("请配置账表数据源插件。", "002002030008140", SubSystemType.BOS));
            }
			SysReportServicePlugInProxy plugInProxy = new SysReportServicePlugInProxy(_plugInList);
			PlugInProxy = plugInProxy;
        }

        /// <summary>
        /// _parameter and _filter are replaced; _businessInfo keeps the value from the
        /// constructor.
        /// </summary>
        public void SetParameter(ReportServiceParameter parameter)
        {
            _parameter = parameter;
            _filter = parameter.RptFilterParams;
        }

		/// <summary>
		/// 初始化操作
		/// </summary>
		/// <remarks>
		/// 由工作流直接调用，与客户端软关闭共用
		/// </remarks>
		public void Initialize()
		{
			// Must run before any query so that each plugin has the context and business info;
			// SysReportInstanceCache calls it right after construction.
			foreach (AbstractSysReportServicePlugIn abstractSysReportServicePlugIn in _plugInList)
			{
				abstractSysReportServicePlugIn.SetContext(Context, _businessInfo);
			}
		}
		/// <summary>
		/// 查询报表数据并得到临时表名称
		/// </summary>
		public DataTable GetData(bool isAfterQueryCloseReport)
		{
			return PlugInProxy.GetData(_filter, isAfterQueryCloseReport);
		}
		/// <summary>
		/// 根据过滤条件，得到临时表数据
		/// </summary>
		public string GetDataTableName()
		{
			// Uses the stored filter and passes false as the second argument. The overload below
			// hands its own parameter to the proxy and leaves the stored one untouched.
			return PlugInProxy.GetDataTableName(_filter, false);
		}

        /// <summary>
        /// 根据过滤条件，得到临时表数据
        /// </summary>
        /// <param name="parameter">报表服务参数</param>
        public string GetDataTableName(ReportServiceParameter parameter)
        {
            return PlugInProxy.GetDataTableName(parameter);
        }

		/// <summary>
		/// 执行报表查询
		/// </summary>
		/// <returns>交叉报表可以处理的数据源</returns>
		public IPivotGridReport GetCrossReportData()
		{
			return PlugInProxy.GetCrossReportData(_parameter);
		}

		/// <summary>
		/// 直接输出报表数据
		/// </summary>
		/// <returns>交叉报表可以处理的数据源</returns>
		public IReportData GetReportData()
		{
			return PlugInProxy.GetReportData(_parameter);
		}


		/// <summary>
		/// 直接输出报表数据
		/// </summary>
		/// <returns>交叉报表可以处理的数据源</returns>
		public IMoveReport GetListAndReportData()
		{
			// Casts the stored parameter to MoveReportServiceParameter, so this method and
			// ExportMoveRptAllPage throw InvalidCastException when the instance was built or reset
			// with another parameter type.
			return PlugInProxy.GetListAndReportData((MoveReportServiceParameter)_parameter);
		}

		/// <summary>
		/// 树形报表专用: 执行报表查询
		/// </summary>
		/// <returns>交叉报表可以处理的数据源</returns>
		public ITreeReport GetTreeReportData()
		{
			return PlugInProxy.GetTreeReportData(_parameter);
		}

		/// <summary>
		/// 引出数据
		/// </summary>
		/// <returns>IReportData</returns>
		public IReportData GetExportData()
		{
			return PlugInProxy.GetExportData(_parameter);
		}

		/// <summary>
		/// 移动端定制引出全部正侧报数据（包括取数及列显示费用项目拼接功能）
		/// </summary>
		/// <returns>IReportData</returns>
		public MoveRptAllPage ExportMoveRptAllPage()
		{
			return this.PlugInProxy.ExportMoveRptAllPage((MoveReportServiceParameter)this._parameter);
		}


		/// <summary>
		/// 表自动锁定超时,后台自动删除报表临时表
		/// </summary>
		public void DropTempTable()
		{
			PlugInProxy.DropTempTable();
		}

		/// <summary>
		/// 关闭报表时清除报表实例缓存
		/// </summary>
		public void CloseReportInstance()
		{
			PlugInProxy.CloseReportInstance();
		}

		/// <summary>
		/// 清除报表服务实例中的所有临时表
		/// </summary>
		public void ClearAllTempTable()
		{
			PlugInProxy.ClearAllTempTable();
		}

		/// <summary>
		/// 工厂方法，创建所有的SysReportService_PlugIn
		/// </summary>
		/// <param name="sysReportServicePlugins">插件配置</param>
		/// <returns>返回生成的插件数组</returns>
		public List<AbstractSysReportServicePlugIn> CreateSysReportServicePlugIns(List<PlugIn> sysReportServicePlugins)
		{
			List<AbstractSysReportServicePlugIn> list = new List<AbstractSysReportServicePlugIn>();
			// Disabled plugins are skipped, and the break ends the loop at the first enabled
			// plugin that yields an instance, so the list holds at most one. Example: [disabled A,
			// enabled B, enabled C] gives [B].
			foreach (PlugIn plugIn in sysReportServicePlugins)
			{
				if (plugIn.IsEnabled)
				{
					AbstractSysReportServicePlugIn abstractSysReportServicePlugIn = CreateSysReportServicePlugIn(plugIn);
					if (abstractSysReportServicePlugIn != null)
					{
						list.Add(abstractSysReportServicePlugIn);
						break;
					}
				}
			}
			return list;
		}


		/// <summary>
		/// 产生SysReport_PlugIn实例
		/// </summary>
		/// <param name="plugin">插件配置</param>
		/// <returns>返回生成的插件</returns>
		private AbstractSysReportServicePlugIn CreateSysReportServicePlugIn(PlugIn plugin)
		{
			// Type 1 is built as a Python plugin from its compiled script, base code and source;
			// every other type is loaded by class name.
			if (plugin.PlugInType == 1)
			{
				return new PythonReportServicePlugIn(plugin.GenerateCompiledPython(), plugin.GetBaseCode(), plugin.PyScript);
			}
			Type orRegister = TypesContainer.GetOrRegister(plugin.ClassName);
			if (orRegister == null)
			{
                // An unresolvable class name throws with that name in the message instead of
                // returning null.
                throw new KDException("BOS", string.Format(ResManager.LoadKDString("未能加载程序集:{0}", "002002030039944", SubSystemType.BOS), plugin.ClassName));
			}
			return ApmProxyHelper.CreateProxy<AbstractSysReportServicePlugIn>(orRegister);
		}
	}
}
