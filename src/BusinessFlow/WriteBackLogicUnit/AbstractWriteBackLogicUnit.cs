/*
 * Runs the write-back logic for one source row at a time. The base unit reads all shared state
 * through the WriteBackEngineContext given to InitializeContext, and it resolves the rule's commit
 * and close fields lazily. InitDynamicRowModel must run before WriteBack, and WriteBackRow and
 * SourceRow must be set, because the bill logic binds the row model to the source row, climbs to
 * the bill root, asks CanWriteBack and then runs DoTaskBefore, DoTask and DoTaskLast in that
 * order. CloseRowLogic tests the rule's close formula on the row, sets the entry close status and,
 * depending on the policy, the bill close status, stamps or clears operator and date, writes log
 * entries and fires the before and after plugin events. CustomReadFields lists the extra fields a
 * unit needs loaded.
 */
namespace Kingdee.BOS.App.Core.BusinessFlow.WriteBackLogicUnit
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Kingdee.BOS;
	using Kingdee.BOS.BusinessEntity.BusinessFlow;
	using Kingdee.BOS.Core.BusinessFlow;
	using Kingdee.BOS.Core.BusinessFlow.PlugIn;
	using Kingdee.BOS.Core.BusinessFlow.PlugIn.Args;
	using Kingdee.BOS.Core.DependencyRules.RowModel;
	using Kingdee.BOS.Core.Metadata;
	using Kingdee.BOS.Core.Metadata.EntityElement;
	using Kingdee.BOS.Core.Metadata.FieldElement;
	using Kingdee.BOS.Core.Metadata.StatusElement;
	using Kingdee.BOS.Core.Metadata.Util;
	using Kingdee.BOS.Core.Util;
	using Kingdee.BOS.Orm.DataEntity;
	using Kingdee.BOS.Orm.Metadata.DataEntity;
	using Kingdee.BOS.Resource;
	using Kingdee.BOS.Util;

	/// <summary>
	/// 反写逻辑单元
	/// </summary>
	internal abstract class AbstractWriteBackLogicUnit
	{
		/// <summary>
		/// 反写引擎上下文
		/// </summary>
		protected WriteBackEngineContext EngineContext { get; private set; }

		/// <summary>
		/// BOS设计器数据行
		/// </summary>
		protected DynamicRowModel BOSDynamicRow;

		/// <summary>
		/// 会话
		/// </summary>
		public Context Context
		{
			get
			{
				// Every context-backed property reads through EngineContext, so none of them works
				// until InitializeContext has been called.
				return this.EngineContext.Context;
			}
		}

		/// <summary>
		/// 反写规则
		/// </summary>
		public WriteBackRuleElement Rule
		{
			get
			{
				return this.EngineContext.Rule;
			}
		}

		/// <summary>
		/// 源单元数据
		/// </summary>
		public BusinessInfo SourceBusinessInfo
		{
			get
			{
				return this.EngineContext.SourceBusinessInfo;
			}
		}

		/// <summary>
		/// 源单单据体（子类实体）的元数据
		/// </summary>
		public BusinessInfo SubSrcBusinessInfo
		{
			get
			{
				return this.EngineContext.SubSrcBusinessInfo;
			}
		}

		/// <summary>
		/// 源单单据体实体模型
		/// </summary>
		protected Entity SourceEntity
		{
			get
			{
				return this.EngineContext.SourceEntity;
			}
		}

		/// <summary>
		/// 反填的数据行
		/// </summary>
		public Kingdee.BOS.BusinessEntity.BusinessFlow.WRule<Id> WriteBackRow { get; set; }

		/// <summary>
		/// 当前反写的源单数据行
		/// </summary>
		public Kingdee.BOS.BusinessEntity.BusinessFlow.WSRow<Id> SourceRow { get; set; }

		/// <summary>
		/// 源单反写字段元数据实体
		/// </summary>
		private Field _sourceCommitField = null;

		/// <summary>
		/// 源单行关闭字段元数据实体
		/// </summary>
		private Field _sourceEntryCloseField = null;

		/// <summary>
		/// 源单关闭字段元数据实体
		/// </summary>
		private Field _sourceBillCloseField = null;

		/// <summary>
		/// 源单反写字段元数据实体
		/// </summary>
		protected Field SourceCommitField
		{
			get
			{
				// Resolved on first access and cached; a key that is missing from the source
				// metadata throws KDBusinessException with the rule name, the key and the form
				// name.
				if (this._sourceCommitField == null)
				{
					this._sourceCommitField = this.SourceBusinessInfo.GetField(this.Rule.SourceCommitFieldKey);
					if (this._sourceCommitField == null)
					{
						throw new KDBusinessException("wb", string.Format(ResManager.LoadKDString("反写规则[{0}]上配置的反写字段[{1}]在[{2}]上不存在！", "002002030007675", SubSystemType.BOS), this.Rule.Name.ToString(), this.Rule.SourceCommitFieldKey, this.SourceBusinessInfo.GetForm().Name.ToString()));
					}
				}

				return this._sourceCommitField;
			}
		}
		
		/// <summary>
		/// 源单行关闭字段元数据实体
		/// </summary>
		protected Field SourceEntryCloseField
		{
			get
			{
				// Optional field: a blank key leaves it null, and a key that is not found also
				// returns null and is looked up again on the next access, because only non-null
				// results are cached.
				if (this._sourceEntryCloseField == null && !string.IsNullOrWhiteSpace(this.Rule.EntityCloseFieldKey))
				{
					this._sourceEntryCloseField = this.SourceBusinessInfo.GetField(this.Rule.EntityCloseFieldKey);
				}

				return this._sourceEntryCloseField;
			}
		}

		/// <summary>
		/// 源单关闭字段元数据实体
		/// </summary>
		protected Field SourceBillCloseField
		{
			get
			{
				if (this._sourceBillCloseField == null && !string.IsNullOrWhiteSpace(this.Rule.BillCloseFieldKey))
				{
					this._sourceBillCloseField = this.SourceBusinessInfo.GetField(this.Rule.BillCloseFieldKey);
				}

				return this._sourceBillCloseField;
			}
		}

		/// <summary>
		/// 初始化上下文
		/// </summary>
		/// <param name="engineContext"></param>
		public void InitializeContext(WriteBackEngineContext engineContext)
		{
			// Must run before any other member, since every rule and metadata accessor reads from
			// this context.
			this.EngineContext = engineContext;
		}

		/// <summary>
		/// 自定义的读取列表
		/// </summary>
		/// <returns></returns>
		public virtual List<string> CustomReadFields()
		{
			// Returns a new empty list each time so overrides can append to it without affecting
			// other units.
			return new List<string>();
		}

		/// <summary>
		/// 初始化数据行
		/// </summary>
		public void InitDynamicRowModel()
		{
			// The row model is built over the sub-entity metadata and keyed by the source entity;
			// the write-back flag is set on it before any row is bound.
			this.BOSDynamicRow = new DynamicRowModel(this.SourceEntity.Key, this.SubSrcBusinessInfo);
			this.BOSDynamicRow.IsWriteBack = true;
		}

		/// <summary>
		/// 写回逻辑
		/// </summary>
		public virtual void WriteBack()
		{
		}

		/// <summary>
		/// A null list throws; blank keys are skipped; duplicates are not checked here, unlike
		/// AddStatusFields.
		/// </summary>
		protected void AddFieldElement(List<string> lstFields, string fieldKey)
		{
			if (lstFields == null)
			{
				throw new ArgumentNullException("lstFields");
			}

			if (!string.IsNullOrWhiteSpace(fieldKey))
			{
				lstFields.Add(fieldKey);
			}
		}
	}

	/// <summary>
	/// 单据反写逻辑
	/// </summary>
	internal abstract class AbstractBillWritebackLogic : AbstractWriteBackLogicUnit
	{
		/// <summary>
		/// 单据数据包
		/// </summary>
		protected DynamicObject _billDataEntity;

		/// <summary>
		/// 实体对象
		/// </summary>
		protected DynamicObject _entityDataEntity;

		/// <summary>
		/// 自定义关闭条件时需要读取的字段
		/// </summary>
		/// <returns></returns>
		public override List<string> CustomReadFields()
		{
			List<string> lstCustomReadFields = base.CustomReadFields();

			return lstCustomReadFields;
		}

		/// <summary>
		/// 写回
		/// </summary>
		public sealed override void WriteBack()
		{
			// A source row without a data entity is skipped entirely, with no plugin event and no
			// log entry.
			this._entityDataEntity = this.SourceRow.SourceDataEntity;
			if (this._entityDataEntity == null)
			{
				return;
			}

			// Binds the row model to this source row, so the field reads and writes made in DoTask
			// act on it.
			this.BOSDynamicRow.SetRowContext(this.SourceRow.SourceDataEntity, -1);

			// 计算单据数据包
			this._billDataEntity = this.SourceRow.SourceDataEntity;
			// Climbs Parent links to the root object; for an entry row that is the bill header,
			// and a header row is its own root.
			while (this._billDataEntity.Parent != null)
			{
				this._billDataEntity = this._billDataEntity.Parent as DynamicObject;
			}

			// Checked only after both data entities are set, because CloseRowLogic's override
			// passes them to the plugin.
			if (this.CanWriteBack)
			{
				this.HandleWritebackLogic();
			}
		}

		/// <summary>
		/// Fixed order: preparation, the change itself, then the after step that CloseRowLogic uses
		/// to report old and new statuses.
		/// </summary>
		protected void HandleWritebackLogic()
		{
			this.DoTaskBefore();
			this.DoTask();
			this.DoTaskLast();
		}

		/// <summary>
		/// 是否允许执行写回
		/// </summary>
		protected virtual bool CanWriteBack
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 前期处理
		/// </summary>
		protected abstract void DoTaskBefore();

		/// <summary>
		/// 具体的反写操作
		/// </summary>
		protected abstract void DoTask();

		/// <summary>
		/// 最后处理
		/// </summary>
		protected abstract void DoTaskLast();
	}

	/// <summary>
	/// 行关闭、反关闭
	/// </summary>
	internal class CloseRowLogic : AbstractBillWritebackLogic
	{
		/// <summary>
		/// 验证表达式解析参数
		/// </summary>
		private VerifyExpressionParameter _verifyParameter;

		/// <summary>
		/// 行关闭状态
		/// </summary>
		private string _entryCloseStatus;

		/// <summary>
		/// 单据关闭状态
		/// </summary>
		private string _billCloseStatus;

		/// <summary>
		/// 行操作前原始的行关闭状态
		/// </summary>
		private string _entryOldCloseStatus;

		/// <summary>
		/// 行操作前原始的单据关闭状态
		/// </summary>
		private string _billOldCloseStatus;

		/// <summary>
		/// 是否允许执行写回
		/// </summary>
		protected override bool CanWriteBack
		{
			get
			{
				string tip;

				// Without an entry close field or a close formula, the row logs a closeControl
				// entry and is skipped before any plugin event fires.
				if (this.SourceEntryCloseField == null || string.IsNullOrWhiteSpace(this.Rule.CloseCheckFormula))
				{
					// 未设置关闭条件，始终无法关闭
					tip = "未设置关闭状态字段或关闭条件";
					this.EngineContext.WBLogHelper.AddWBRowInfo(this.WriteBackRow.Id, this.WriteBackRow.Row, 
						WBMsgType.closeControl, tip, SourceRow);
					return false;
				}

				// 执行插件，允许插件在运行关闭逻辑处理前做处理
				BusinessFlowServicePlugInProxy servicePlugInProxy = this.EngineContext.ServicePlugInProxy;
				BeforeCloseRowEventArgs beforeCloseRowEventArgs = new BeforeCloseRowEventArgs()
				{
					SourceBusinessInfo = this.SourceBusinessInfo,
					SourceEntity = this.SourceEntity,
					SourceDataObject = this._billDataEntity,
					SourceActiveRow = this._entityDataEntity,
					Rule = this.Rule,
					OperationName = this.EngineContext.CurrWriteBackOpType.ToString(),
					SourceCloseField = this.SourceEntryCloseField,
					WriteBackRuleRow = this.WriteBackRow
				};

				servicePlugInProxy.FireBeforeCloseRow(beforeCloseRowEventArgs);

				// A plugin can cancel the close handling for this row; the cancel is logged and no
				// status is changed.
				if (beforeCloseRowEventArgs.Cancel)
				{
					tip = "插件取消处理";
					this.EngineContext.WBLogHelper.AddWBRowInfo(this.WriteBackRow.Id, this.WriteBackRow.Row,
						WBMsgType.closeControl, tip, SourceRow);
					return false;
				}

				return base.CanWriteBack;
			}
		}

		/// <summary>
		/// 在逻辑中不会直接使用，那为何还需要额外列出需要读取的字段呢
		/// 1、优化SQL，由于反写时候会直接覆盖关闭、业务关闭的字段，可以不先取数据，直接把需要改写的字段列出来即可
		/// 2、逻辑前置处理
		/// </summary>
		public override List<string> CustomReadFields()
		{
			// Adds the entry and bill close keys, the operator and date keys of their status
			// items, and every variable in the close formula, because the close logic overwrites
			// these fields and the formula reads them.
			List<string> lst = base.CustomReadFields();
			if (!string.IsNullOrWhiteSpace(this.Rule.EntityCloseFieldKey))
			{
				this.AddFieldElement(lst, this.Rule.EntityCloseFieldKey);

				this.AddStatusFields(lst, this.Rule.EntityCloseFieldKey);
			}

			if (!string.IsNullOrWhiteSpace(this.Rule.BillCloseFieldKey))
			{
				this.AddFieldElement(lst, this.Rule.BillCloseFieldKey);

				// 更新关闭状态时，需要把状态涉及的操作人、操作时间字段都更新；因此要添加状态字段
				this.AddStatusFields(lst, this.Rule.BillCloseFieldKey);
			}

			// 关闭条件里可能涉及了主表上的字段需要读取
			string[] vars = CalcExprParser.GetExprVariables(this.Rule.CloseCheckFormula, BFUtils.GetExprssionTip(this.Rule));
			// GetExprVariables may return null or an empty array; only a non-empty result is
			// added, and it is not checked for duplicates.
			if (vars != null && vars.Length > 0)
			{
				lst.AddRange(vars);
			}

			return lst;
		}

		/// <summary>
		/// Adds nothing when the key does not resolve to a BillStatusField; otherwise it adds each
		/// status item's operator and date keys once, compared case-insensitively.
		/// </summary>
		private void AddStatusFields(List<string> lstFields, string fieldKey)
		{
			if (lstFields == null)
			{
				throw new ArgumentNullException("lstFields");
			}

			// 更新关闭状态时，需要把状态涉及的操作人、操作时间字段都更新；因此要添加状态字段
			BillStatusField bsf = this.SourceBusinessInfo.GetField(fieldKey) as BillStatusField;
			if (bsf == null)
			{
				return;
			}

			foreach (StatusItem item in bsf.StatusItems)
			{
				if (!string.IsNullOrWhiteSpace(item.OperationerKey))
				{
					if (!lstFields.Any(t => StringUtils.EqualsIgnoreCase(t, item.OperationerKey)))
					{
						lstFields.Add(item.OperationerKey);
					}
				}

				if (!string.IsNullOrWhiteSpace(item.OperationDateKey))
				{
					if (!lstFields.Any(t => StringUtils.EqualsIgnoreCase(t, item.OperationDateKey)))
					{
						lstFields.Add(item.OperationDateKey);
					}
				}
			}
		}

		protected override void DoTaskBefore()
		{
		}

		/// <summary>
		/// 具体反写逻辑
		/// </summary>
		protected override void DoTask()
		{
			// Starts from the fail statuses so the after event reports them unless closing
			// succeeds; the bill status is set this way even when the rule has no bill close
			// field.
			this._entryCloseStatus = this.Rule.EntityCloseFieldFailStatus;
			this._billCloseStatus = this.Rule.BillCloseFieldFailStatus;

			bool hadBillLevelCloseField = false;

			if (this.SourceBillCloseField != null)
			{
				hadBillLevelCloseField = true;

				// Old values are read before any field is written so the after event can compare
				// old and new statuses.
				this._billOldCloseStatus = Convert.ToString(this.BOSDynamicRow.GetFieldValue(this.SourceBillCloseField.Key));
			}

			this._entryOldCloseStatus = Convert.ToString(this.BOSDynamicRow.GetFieldValue(this.SourceEntryCloseField.Key));

			// 解析关闭表达式
			if (this._verifyParameter == null)
			{
				this._verifyParameter = new VerifyExpressionParameter(this.BOSDynamicRow, this.Rule.CloseCheckExpression, 
					this.EngineContext.FunctionLib);
				this._verifyParameter.Context = this.EngineContext.Context;
			}

			this._verifyParameter.ActiveRow = this._entityDataEntity;
			this._verifyParameter.ErrorTip = BFUtils.GetExprssionTip(this.Rule);

			// 判断关闭条件
			bool isClose = ConditionParser.VerifyExpression(this._verifyParameter);

			if (isClose)
			{
				this._entryCloseStatus = this.Rule.EntityCloseFieldSuccesStatus;

				// The entry close field must be a BillStatusField, otherwise this cast throws; the
				// bill is only tried for closing after the row itself closes.
				this.CloseEntityObject((BillStatusField)this.SourceEntryCloseField, this.Rule.EntityCloseFieldSuccesStatus);

				if (hadBillLevelCloseField)
				{
					this.TryCloseBill();
				}
			}
			else
			{
				// When the formula fails, the row is set to the fail status and the bill is
				// considered for reopening under the same policy rules.
				this.UncloseEntityObject((BillStatusField)this.SourceEntryCloseField, this.Rule.EntityCloseFieldFailStatus);

				if (hadBillLevelCloseField)
				{
					this.TryUnCloseBill();
				}
			}

			// 反写日志预处理，记录当前关闭的状态
			string logInfo = isClose ? "关闭" : "反关闭";
			// The bill entry logs the direction that was tried, or the unhandled marker when there
			// is no bill close field; it does not record whether TryCloseBill or TryUnCloseBill
			// changed anything.
			this.EngineContext.WBLogHelper.AddWBRowInfo(this.WriteBackRow.Id, this.WriteBackRow.Row,
				WBMsgType.closeRow, logInfo, SourceRow);

			string billLogInfo = hadBillLevelCloseField ? (isClose ? "关闭" : "反关闭") : "未处理";
			this.EngineContext.WBLogHelper.AddWBRowInfo(this.WriteBackRow.Id, this.WriteBackRow.Row,
				WBMsgType.closeBill, billLogInfo, SourceRow);
		}

		/// <summary>
		/// Writes the new status, then looks for the status item whose value matches it exactly;
		/// without a match only the status changes.
		/// </summary>
		private void CloseEntityObject(BillStatusField closeField, string statusValue)
		{
			if (closeField == null)
			{
				return;
			}

			// 行状态、行业务关闭状态
			this.BOSDynamicRow.SetFieldValue(closeField.Key, statusValue);

			StatusItem si = closeField.StatusItems.FirstOrDefault(t => t.StatusValue == statusValue);
			if (si == null)
			{
				return;
			}

			// The operator field counts only if it is a UserField, and both fields are resolved in
			// the sub-entity metadata.
			Field operationerField = this.SubSrcBusinessInfo.GetField(si.OperationerKey) as UserField;
			Field operatonDateField = this.SubSrcBusinessInfo.GetField(si.OperationDateKey);

			// 行关闭：关闭操作人、关闭操作时间
			if (operationerField != null)
			{
				// 设置操作人
				object operationerValue = this.BOSDynamicRow.GetFieldValue(operationerField.Key);
				// An operator already set is kept; only null or "<null>" is replaced by a new
				// object whose first property holds the current user id.
				if (operationerValue == null || StringUtils.EqualsIgnoreCase(operationerValue.ToString(), "<null>"))
				{
					DynamicObject operatorObj = new DynamicObject(((BaseDataField)operationerField).RefFormDynamicObjectType);
					operatorObj[0] = this.Context.UserId;
					this.BOSDynamicRow.SetFieldValue(operationerField.Key, operatorObj);
				}
			}

			if (operatonDateField != null)
			{
				// 设置操作时间
				object operationDateValue = this.BOSDynamicRow.GetFieldValue(operatonDateField.Key);
				// The close date is stamped from the service's system time only when the field is
				// still empty, so closing again keeps the first date.
				if (operationDateValue == null || StringUtils.EqualsIgnoreCase(operationDateValue.ToString(), "<null>"))
				{
					this.BOSDynamicRow.SetFieldValue(
						operatonDateField.Key, ServiceHelper.GetService<Kingdee.BOS.Contracts.ITimeService>().GetSystemDateTime(this.Context));
				}
			}
		}

		/// <summary>
		/// Writes the fail status and then clears the operator and date fields named by the status
		/// item that matches this fail value, not the fields of the success item.
		/// </summary>
		private void UncloseEntityObject(BillStatusField closeField, string statusValue)
		{
			if (closeField == null)
			{
				return;
			}

			// 行状态、行业务关闭状态
			this.BOSDynamicRow.SetFieldValue(closeField.Key, statusValue);

			StatusItem si = closeField.StatusItems.FirstOrDefault(t => t.StatusValue == statusValue);
			if (si == null)
			{
				return;
			}

			Field operationerField = this.SubSrcBusinessInfo.GetField(si.OperationerKey) as UserField;
			Field operatonDateField = this.SubSrcBusinessInfo.GetField(si.OperationDateKey);

			// 行反关闭：清空操作人、操作时间
			if (operationerField != null)
			{
				this.BOSDynamicRow.SetFieldValue(operationerField.Key, null);
			}

			if (operatonDateField != null)
			{
				this.BOSDynamicRow.SetFieldValue(operatonDateField.Key, null);
			}
		}

		/// <summary>
		/// The after event carries old and new entry and bill statuses so a plugin can see what
		/// changed.
		/// </summary>
		protected override void DoTaskLast()
		{
			// 执行插件，允许插件在运行关闭逻辑处理后做处理
			BusinessFlowServicePlugInProxy servicePlugInProxy = this.EngineContext.ServicePlugInProxy;
			AfterCloseRowEventArgs afterCloseRowEventArgs = new AfterCloseRowEventArgs()
			{
				SourceBusinessInfo = this.SourceBusinessInfo,
				SourceEntity = this.SourceEntity,
				SourceDataObject = this._billDataEntity,
				SourceActiveRow = this._entityDataEntity,
				Rule = this.Rule,
				WriteBackRuleRow = this.WriteBackRow,
				OperationName = this.EngineContext.CurrWriteBackOpType.ToString(),
				SourceCloseField = this.SourceEntryCloseField,

				EntryCloseFieldStatus = this._entryCloseStatus,
				BillCloseFieldStatus = this._billCloseStatus,
				EntryOldCloseFieldStatus = this._entryOldCloseStatus,
				BillOldCloseFieldStatus = this._billOldCloseStatus
			};

			servicePlugInProxy.FireAfterCloseRow(afterCloseRowEventArgs);
		}

		/// <summary>
		/// 尝试关闭单据
		/// </summary>
		private void TryCloseBill()
		{
			bool canCloseBill = true;
			// ByFormula closes the bill whenever this row closes. EveryRowClosed scans every row
			// of the close field's entity in the bill and blocks if any status differs, ignoring
			// case, from the success status; with success "B" and rows B, B, A, the bill stays
			// open. A close field on the header skips the scan.
			if (this.Rule.BillClosePolicy == BillClosePolicy.ByFormula)
			{
				canCloseBill = true;
			}
			else if (this.Rule.BillClosePolicy == BillClosePolicy.EveryRowClosed && !(this.SourceEntryCloseField.Entity is HeadEntity))
			{
				// 找到行关闭状态属性
				DynamicProperty closeProrerty = this.SourceEntryCloseField.DynamicProperty;

				// 找到行关闭状态所在实体的数据包集合
				DynamicObjectCollection targetEntities = this.SourceEntryCloseField.Entity.DynamicProperty.GetValue(this._billDataEntity) as DynamicObjectCollection;
				foreach (DynamicObject item in targetEntities)
				{
					string closeRowStatus = closeProrerty.GetValue(item) as string;
					if (!StringUtils.EqualsIgnoreCase(closeRowStatus, this.Rule.EntityCloseFieldSuccesStatus))
					{
						canCloseBill = false;
						break;
					}
				}
			}

			if (canCloseBill)
			{
				// Keeps the after event's bill status in line with the status written to the
				// field.
				this._billCloseStatus = this.Rule.BillCloseFieldSuccesStatus;
				this.CloseEntityObject((BillStatusField)this.SourceBillCloseField, this.Rule.BillCloseFieldSuccesStatus);
			}
		}

		private void TryUnCloseBill()
		{
			bool canUnCloseBill = true;
			// Mirror of TryCloseBill: EveryRowClosed reopens the bill whenever this row reopens.
			// ByFormula reopens it only when no row still has the success status; rows B, A with
			// success "B" keep the bill closed.
			if (this.Rule.BillClosePolicy == BillClosePolicy.EveryRowClosed)
			{
				canUnCloseBill = true;
			}
			else if (this.Rule.BillClosePolicy == BillClosePolicy.ByFormula && !(this.SourceEntryCloseField.Entity is HeadEntity))
			{
				// 找到行关闭状态属性
				DynamicProperty closeProrerty = this.SourceEntryCloseField.DynamicProperty;

				// 找到行关闭状态所在实体的数据包集合
				DynamicObjectCollection targetEntities = this.SourceEntryCloseField.Entity.DynamicProperty.GetValue(this._billDataEntity) as DynamicObjectCollection;
				foreach (DynamicObject item in targetEntities)
				{
					string closeRowStatus = closeProrerty.GetValue(item) as string;
					if (StringUtils.EqualsIgnoreCase(closeRowStatus, this.Rule.EntityCloseFieldSuccesStatus))
					{
						canUnCloseBill = false;
						break;
					}
				}
			}

			if (canUnCloseBill)
			{
				this._billCloseStatus = this.Rule.BillCloseFieldFailStatus;
				this.UncloseEntityObject((BillStatusField)this.SourceBillCloseField, this.Rule.BillCloseFieldFailStatus);
			}
		}
	}
}
