/*
 * Base for the write-back units that the engine runs. The engine calls InitializeContext to copy
 * shared settings, sets CurrSourceViewState and collects CustomReadFields. It then assigns
 * SourceEntitySet and calls WriteBack. The protected field properties resolve source fields by key
 * on every access, so they work only after InitializeContext. The view-state-based ones also need
 * a non-null CurrSourceViewState. Both virtual defaults do nothing.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using System;
using System.Collections.Generic;
using Kingdee.BOS.App.Core.StateTracker.DataEntities;

namespace Kingdee.BOS.App.Core.StateTracker.WriteBackLogicUnit
{
	/// <summary>
	/// 回写逻辑单元抽象基类
	/// </summary>
	public abstract class AbstractWriteBackLogicUnit
	{
		/// <summary>
		/// 单据上下文
		/// </summary>
		public Context Context
		{
			get;
			private set;
		}

		/// <summary>
		/// 回写操作上下文
		/// </summary>
		protected WriteBackEngineContext EngineContext
		{
			get;
			private set;
		}

		/// <summary>
		/// 状态追踪配置
		/// </summary>
		public StateTrackerElement StateTrackerSchema
		{
			get;
			private set;
		}

		/// <summary>
		/// 源单信息（包含从主子实体）
		/// </summary>
		public BusinessInfo SourceBusinessInfo
		{
			get;
			private set;
		}

		/// <summary>
		/// 源单单据追踪设置
		/// </summary>
		public BillTrackerElement SourceBillTrackerInfo
		{
			get;
			private set;
		}

		/// <summary>
		/// 目标单状态
		/// </summary>
		public BusinessStateElement TargetState
		{
			get;
			private set;
		}

		/// <summary>
		/// 源单TalbeId
		/// </summary>
		public int SourceTableId
		{
			get;
			private set;
		}

		/// <summary>
		/// 源单数据集合
		/// </summary>
		public ExtendedDataEntitySet SourceEntitySet { get; set; }

		/// <summary>
		/// 控制字段
		/// </summary>
		protected Field ControlField
		{
			get
			{
				// Resolved by the same WriteFieldKey that the engine uses to choose the entity for
				// its source filter.
				return SourceBusinessInfo.GetField(SourceBillTrackerInfo.WriteFieldKey);
			}
		}

		/// <summary>
		/// 计量单位字段
		/// </summary>
		protected Field UnitField
		{
			get
			{
				// This returns null instead of dereferencing a missing control field. Otherwise
				// the control field's ControlFieldKey names the unit field.
				if (ControlField == null)
				{
					return null;
				}
				return SourceBusinessInfo.GetField(ControlField.ControlFieldKey);
			}
		}

		/// <summary>
		/// 结单下限控制字段
		/// </summary>
		protected Field CloseLowerLimitField
		{
			get
			{
				// These properties read their keys from CurrSourceViewState, so each access
				// reflects the view state the engine last assigned.
				return SourceBusinessInfo.GetField(CurrSourceViewState.CloseLowerLimitFieldKeyOrConst);
			}
		}

		/// <summary>
		/// 超下推上限控制字段
		/// </summary>
		protected Field PushHighLimitField
		{
			get
			{
				return SourceBusinessInfo.GetField(CurrSourceViewState.PushHighLimitFieldKeyOrConst);
			}
		}

		/// <summary>
		/// 回写数量字段
		/// </summary>
		protected Field ActualDeductField
		{
			get
			{
				return SourceBusinessInfo.GetField(CurrSourceViewState.WriteBackFieldKey);
			}
		}

		/// <summary>
		/// 追踪数量字段
		/// </summary>
		protected Field DeductField
		{
			get
			{
				return SourceBusinessInfo.GetField(CurrSourceViewState.ViewFieldKey);
			}
		}

		/// <summary>
		/// 单据体结单字段
		/// </summary>
		protected Field EntryCloseField
		{
			get
			{
				return SourceBusinessInfo.GetField(CurrSourceViewState.EntryCloseFieldKey);
			}
		}

		/// <summary>
		/// 单据结单字段
		/// </summary>
		protected Field CloseField
		{
			get
			{
				return SourceBusinessInfo.GetField(CurrSourceViewState.CloseFieldKey);
			}
		}

		internal ViewStateElement CurrSourceViewState { get; set; }

		protected const string ViewState_PropertyKey = "_SelQty_";
		protected const string CanUseQty_PropertyKey = "_CanUseQty_";
		protected const string Writeback_PropertyKey = "_RealQty_";

		protected const string IsAvailableData_PropertyKey = "_IsAvailableData_";

		/// <summary>
		/// 初始化数据
		/// </summary>
		public void InitializeContext(WriteBackEngineContext engineContext)
		{
			// The engine calls this before CustomReadFields. Values are captured at this moment,
			// so later reassignments on the context are visible only through EngineContext.
			EngineContext = engineContext;
			this.Context = engineContext.Context;
			SourceBusinessInfo = engineContext.SourceBusinessInfo;
			SourceBillTrackerInfo = engineContext.SourceBillTracker;
			TargetState = engineContext.TargetState;
			StateTrackerSchema = engineContext.StateTrackerSchema;
			SourceTableId = engineContext.SourceTableId;
		}

		/// <summary>
		/// 读取附加字段列表
		/// </summary>
		/// <remarks>任何引擎都不应该读取状态相关的字段</remarks>
		public virtual Field[] CustomReadFields()
		{
			// An empty array lets the engine's AddRange add nothing for units that need no extra
			// fields.
			return new Field[0];
		}

		/// <summary>
		/// The engine passes its TargetData here, and SourceEntitySet is already assigned before
		/// this call.
		/// </summary>
		public virtual void WriteBack(ExtendedDataEntitySet sourceEntitySet, IEnumerable<StateTrackerRow> filterRowsBySource)
		{
		}

		/// <summary>
		/// Throws when the list is null. Blank keys and keys that GetField does not resolve are
		/// skipped silently, so optional view-state keys can be passed unchecked.
		/// </summary>
		protected void AddFieldElement(List<Field> lstFields, string fieldKey)
		{
			if (lstFields == null)
			{
				throw new ArgumentNullException("lstFields");
			}
			if (!string.IsNullOrWhiteSpace(fieldKey))
			{
				Field fd = SourceBusinessInfo.GetField(fieldKey);
				if (fd != null)
				{
					lstFields.Add(fd);
				}
			}
		}
	}
}
