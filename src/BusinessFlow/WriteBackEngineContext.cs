/*
 * Holds the shared state for one write-back run: the session, function library, source and target
 * metadata, the rule being applied, the rows to write back, per-row write counters, excess-write
 * warnings, the plugin proxy and the log helper. SRowDistributeHis carries the values used when a
 * write-back quantity is spread over one source row. SourceRowWriteTimes keeps a count per rule
 * group for one source row, found by its CId. The context's RemoveWriteTime and WriteTimes look
 * that counter up by cid and delegate to it, treating an unset dictionary or an unknown cid as a
 * count of zero.
 */
namespace Kingdee.BOS.App.Core.BusinessFlow
{
	using System.Collections.Generic;
	using Kingdee.BOS;
	using Kingdee.BOS.BusinessEntity.BusinessFlow;
	using Kingdee.BOS.Core.BusinessFlow;
	using Kingdee.BOS.Core.BusinessFlow.PlugIn;
	using Kingdee.BOS.Core.Metadata;
	using Kingdee.BOS.Core.Metadata.EntityElement;
	using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
	using Kingdee.BOS.Orm.DataEntity;

	/// <summary>
	/// 反写-源单协调行信息
	/// </summary>
	internal class SRowDistributeHis
	{
		/// <summary>
		/// 源单实体ID
		/// </summary>
		public long EntityId { get; set; }

		/// <summary>
		/// 行数据
		/// </summary>
		public DynamicObject RowDataEntity { get; set; }

		/// <summary>
		/// 已经计算过
		/// </summary>
		public bool HadCalc { get; set; }

		/// <summary>
		/// 存储计算的基数
		/// </summary>
		public decimal CalcValue { get; set; }

		/// <summary>
		/// 为了反写回滚
		/// </summary>
		public decimal RollBackValue { get; set; }

		/// <summary>
		/// 分配的反写数量
		/// </summary>
		public decimal DistValue { get; set; }
	}

	/// <summary>
	/// 反写规则逻辑运行上下文
	/// </summary>
	internal class WriteBackEngineContext
	{
		/// <summary>
		/// 会话
		/// </summary>
		public Context Context { get; set; }

		/// <summary>
		/// 函数库
		/// </summary>
		public FunctionManage FunctionLib { get; set; }

		/// <summary>
		/// 目标元数据
		/// </summary>
		public BusinessInfo TargetBusinessInfo { get; set; }

		/// <summary>
		/// 源单元数据
		/// </summary>
		public BusinessInfo SourceBusinessInfo { get; set; }

		/// <summary>
		/// 源单单据体（子类实体）的元数据
		/// </summary>
		public BusinessInfo SubSrcBusinessInfo { get; set; }

		/// <summary>
		/// 目标单关联实体
		/// </summary>
		public LinkEntity TargetLinkEntity { get; set; }

		/// <summary>
		/// 反写规则元数据
		/// </summary>
		public WriteBackRuleElement Rule { get; set; }

		/// <summary>
		/// 源单单据体实体模型
		/// </summary>
		public Entity SourceEntity { get; set; }

		/// <summary>
		/// 需要反写的行列表
		/// </summary>
		public List<WRule<Id>> WriteBackRows { get; set; }

		/// <summary>
		/// 源单行，被反写的次数
		/// </summary>
		public Dictionary<string, SourceRowWriteTimes> SourceRowWriteTimes { get; set; }

		/// <summary>
		/// 源单行超量反写预警
		/// </summary>
		public List<string> ExcessWarnMessages { get; set; }

		/// <summary>
		/// Decrements the counter of the rule group on the row with this cid; nothing happens when
		/// the dictionary is unset or has no entry for the cid, so no counter is created here.
		/// </summary>
		public void RemoveWriteTime(string cid, string ruleGroup)
		{
			if (this.SourceRowWriteTimes == null)
			{
				return;
			}

			SourceRowWriteTimes sourceRowWriteTimes = null;
			if (this.SourceRowWriteTimes.TryGetValue(cid, out sourceRowWriteTimes))
			{
				sourceRowWriteTimes.Remove(ruleGroup);
			}
		}

		/// <summary>
		/// Returns 0 when the dictionary is unset or the cid is unknown; otherwise the row
		/// counter's own rule applies, so a negative count is also reported as 0.
		/// </summary>
		public int WriteTimes(string cid, string ruleGroup)
		{
			if (this.SourceRowWriteTimes == null)
			{
				return 0;
			}

			SourceRowWriteTimes sourceRowWriteTimes = null;
			if (this.SourceRowWriteTimes.TryGetValue(cid, out sourceRowWriteTimes))
			{
				return sourceRowWriteTimes.WriteTimes(ruleGroup);
			}

			return 0;
		}

		/// <summary>
		/// 当前反写操作
		/// </summary>
		internal WriteBackOpType CurrWriteBackOpType { get; set; }

		/// <summary>
		/// 业务流程插件的包装
		/// </summary>
		internal BusinessFlowServicePlugInProxy ServicePlugInProxy { get; set; }

		/// <summary>
		/// 已反写的行CID
		/// </summary>
		public HashSet<string> WritedCIds { get; set; }

		/// <summary>
		/// 反写日志辅助类
		/// </summary>
		public WriteBackLogHelper WBLogHelper{get;set;}
	}

	/// <summary>
	/// Write counter for one source row, keyed by rule group name; CId records which row it belongs
	/// to.
	/// </summary>
	internal class SourceRowWriteTimes
	{
		public SourceRowWriteTimes(string cid)
		{
			this.CId = cid;
			this.RuleGroupWirteTimes = new Dictionary<string, int>();
		}

		public string CId { get; set; }

		public Dictionary<string, int> RuleGroupWirteTimes { get; set; }

		/// <summary>
		/// A blank group is ignored; a group seen for the first time starts from 0, so its first
		/// Add stores 1.
		/// </summary>
		public void Add(string ruleGroup)
		{
			if (string.IsNullOrWhiteSpace(ruleGroup))
			{
				return;
			}

			int times = 0;
			if (!this.RuleGroupWirteTimes.TryGetValue(ruleGroup, out times))
			{
				times = 0;
			}

			++times;
			this.RuleGroupWirteTimes[ruleGroup] = times;
		}

		/// <summary>
		/// A blank group is ignored; an unseen group also starts from 0, so Remove stores -1 and
		/// counts may go below zero (Add, Remove, Remove leaves -1).
		/// </summary>
		public void Remove(string ruleGroup)
		{
			if (string.IsNullOrWhiteSpace(ruleGroup))
			{
				return;
			}

			int times = 0;
			if (!this.RuleGroupWirteTimes.TryGetValue(ruleGroup, out times))
			{
				times = 0;
			}

			--times;
			this.RuleGroupWirteTimes[ruleGroup] = times;
		}

		/// <summary>
		/// Blank group, unknown group and any count of 0 or less all read as 0; for example a
		/// stored -1 returns 0 and needs two Adds before it reads 1.
		/// </summary>
		public int WriteTimes(string ruleGroup)
		{
			if (string.IsNullOrWhiteSpace(ruleGroup))
			{
				return 0;
			}

			int times = 0;
			if (!this.RuleGroupWirteTimes.TryGetValue(ruleGroup, out times))
			{
				return 0;
			}

			if (times <= 0)
			{
				return 0;
			}

			return times;
		}
	}
}
