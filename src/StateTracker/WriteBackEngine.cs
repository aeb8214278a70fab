/*
 * Writes target-bill state back onto source-bill data through an ordered chain of logic units. Do
 * first initializes every unit and gathers the extra fields each one wants read, and the plug-in
 * proxy may then adjust that list. LoadWriteBackData builds a reduced source business info from
 * those fields and selects the source rows referenced by the target rows. It wraps those rows in
 * one shared set. Each unit then writes into that set in registration order, the master-entity
 * objects are saved, and the proxy is notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.StateTracker.DataEntities;
using Kingdee.BOS.App.Core.StateTracker.WriteBackLogicUnit;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.StateTracker
{
	/// <summary> 目标单状态回写引擎</summary>
	/// <remarks> Kingdee.BOS.App.Core.StateTracker </remarks>
	public class WriteBackEngine
	{
		public WriteBackEngineContext WriteBackEngineContext { get; private set; }

		/// <summary>
		/// Created on first registration. Its order is the order in which units are initialized,
		/// read fields and write back.
		/// </summary>
		List<AbstractWriteBackLogicUnit> lstWriteBackLogicUnit;

		/// <summary>
		/// Handed to every unit as CurrSourceViewState before any unit reads its fields.
		/// </summary>
		internal ViewStateElement SourceViewState { private get; set; }

		public WriteBackEngine(WriteBackEngineContext engineContext)
		{
			WriteBackEngineContext = engineContext;
			// These defaults run in this order unless a caller inserts a unit at an index.
			RegisterLogicUnit(new ConvertLink());
			RegisterLogicUnit(new UnitTransLogic());
			RegisterLogicUnit(new PushHighLimitCheck());
			RegisterLogicUnit(new AutoClose());
		}

		/// <summary>
		/// 注册逻辑单元
		/// </summary>
		public void RegisterLogicUnit(AbstractWriteBackLogicUnit logicUnit)
		{
			if (lstWriteBackLogicUnit == null)
			{
				lstWriteBackLogicUnit = new List<AbstractWriteBackLogicUnit>();
			}
			lstWriteBackLogicUnit.Add(logicUnit);
		}

		/// <summary>
		/// The index must lie between 0 and the current count, or List.Insert throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void RegisterLogicUnit(AbstractWriteBackLogicUnit logicUnit, int index)
		{
			if (lstWriteBackLogicUnit == null)
			{
				lstWriteBackLogicUnit = new List<AbstractWriteBackLogicUnit>();
			}
			lstWriteBackLogicUnit.Insert(index, logicUnit);
		}

		/// <summary>
		/// Set only by LoadWriteBackData, so it is valid only after Do has loaded the data. The
		/// save step in Do reuses it.
		/// </summary>
		private BusinessInfo SubSrcBusinessInfo { get; set; }

		public void Do()
		{
			// 收集回写逻辑单元所需要的读取字段
			List<Field> lstCustomFields = new List<Field>();
			foreach (AbstractWriteBackLogicUnit logicUnit in lstWriteBackLogicUnit)
			{
				// This must come before CustomReadFields because units resolve fields through the
				// SourceBusinessInfo assigned here.
				logicUnit.InitializeContext(WriteBackEngineContext);
				logicUnit.CurrSourceViewState = this.SourceViewState;
				lstCustomFields.AddRange(logicUnit.CustomReadFields());
			}
			#region 插件：回写的自定义字段读取后

			IStateTrackerPlugInProxy proxy = WriteBackEngineContext.ServicePlugInProxy;
			if (proxy != null)
			{
				// The plug-in receives the same list object, so any fields it adds or removes
				// change what gets loaded.
				AfterCustomReadFieldsEventArgs eventArg = new AfterCustomReadFieldsEventArgs(lstCustomFields, WriteBackEngineContext.Context, WriteBackEngineContext.SourceBusinessInfo, WriteBackEngineContext.SourceState, WriteBackEngineContext.TargetState, WriteBackEngineContext.StateTrackerSchema);
				proxy.FireAfterCustomReadFields(eventArg);
			}

			#endregion

			// 加载桶装源数据
			ExtendedDataEntitySet sourceEntitySet = LoadWriteBackData(lstCustomFields.ToArray());
			// 逻辑单元逐个回写数据
			foreach (AbstractWriteBackLogicUnit logicUnit in lstWriteBackLogicUnit)
			{
				// All units share one set, so later units see the values that earlier units
				// changed.
				logicUnit.SourceEntitySet = sourceEntitySet;
				logicUnit.WriteBack(sourceEntitySet, WriteBackEngineContext.TargetData);
			}
			// Only the objects under the master entity's key are passed to Save.
			Entity sourceEntity = SubSrcBusinessInfo.Entrys.FirstOrDefault(o => o.EntityType == EntityType.MasterType);
			// 将逻辑单元中修改值写入到底层库
			IDbDriver dbDriver = new OLEDbDriver(WriteBackEngineContext.Context);
			OperateOption operate = OperateOption.Create();
			// The option is set the same way as in LoadWriteBackData, so loading and saving use
			// matching data manager options.
			operate.SetVariableValue("CacheMetadata", false);
			IDataManager dm = DataManagerUtils.GetDataManager(SubSrcBusinessInfo.GetDynamicObjectType(true), dbDriver, operate);
			dm.Save(sourceEntitySet.FindByEntityKey(sourceEntity.Key).Cast<ExtendedDataEntity>().Select(item => item.DataEntity).ToArray());
			#region 插件：回写后完成

			if (proxy != null)
			{
				AfterSaveWritebackDataEventArgs eventArg = new AfterSaveWritebackDataEventArgs(sourceEntitySet, WriteBackEngineContext.Context, WriteBackEngineContext.SourceBusinessInfo, WriteBackEngineContext.SourceState, WriteBackEngineContext.TargetState, WriteBackEngineContext.StateTrackerSchema);
				proxy.FireAfterSaveWritebackData(eventArg);
			}

			#endregion
		}

		/// <summary>
		/// 加载桶装源数据
		/// 回写处理逻辑单元根据
		/// </summary>
		/// <param name="dataFields">需要额外加载的数据字段集合</param>
		private ExtendedDataEntitySet LoadWriteBackData(Field[] dataFields)
		{
			// Fields requested by several units collapse to one key here.
			List<string> entityKeys = dataFields.Select(o => o.Key).Distinct().ToList();
			SubSrcBusinessInfo = WriteBackEngineContext.SourceBusinessInfo.GetSubBusinessInfo(entityKeys);
			// 修改计量字段的参考属性，添加计算用途的小数位数字段量
			UnitField[] unitField = SubSrcBusinessInfo.GetFieldList().Where(o => o is UnitField).Cast<UnitField>().ToArray();
			foreach (UnitField o in unitField)
			{
				// The check ignores case and adds FPrecision at most once per unit field, even
				// when the same metadata object is met again.
				if (o.RefProperties.Where(r => r.Key.Equals("FPrecision", StringComparison.InvariantCultureIgnoreCase)).Count() <= 0)
				{
					o.RefProperties.Add(new BaseDataFieldRefProperty() { Key = "FPrecision", PropertyName = "Precision", IsLocale = false, EntityName = "FBillHead" });
				}
			}
			// 获取底层结果
			Entity sourceEntity = SubSrcBusinessInfo.Entrys.FirstOrDefault(o => o.EntityType == EntityType.MasterType);
			IDbDriver dbDriver = new OLEDbDriver(WriteBackEngineContext.Context);
			OperateOption operate = OperateOption.Create();
			operate.SetVariableValue("CacheMetadata", false);
			DynamicObjectType dots = SubSrcBusinessInfo.GetDynamicObjectType(true);
			IDataManager dm = DataManagerUtils.GetDataManager(dots, dbDriver, operate);
			// The filter restricts the select to the source bills referenced by the target rows.
			DynamicObject[] dos = dm.Select(CreateDataFilter(sourceEntity), operate).Cast<DynamicObject>().ToArray();
			// 批量加载引用对象数据
			CachedLoadReferenceObjectManager cachedManager = new CachedLoadReferenceObjectManager(WriteBackEngineContext.Context, dots, dbDriver, false);
			cachedManager.Load(dos);
			var sourceData = new ExtendedDataEntitySet();
			sourceData.Parse(dos, SubSrcBusinessInfo);
			return sourceData;
		}

		/// <summary>
		/// Collects each target row's source ID for SourceState and builds the filter on the entity
		/// that holds the write field. The IDs are joined without quotes. If that entity is neither
		/// a head nor an entry, the filter stays empty.
		/// </summary>
		private string CreateDataFilter(Entity headEntity)
		{
			string filter = string.Empty;
			List<string> ids = new List<string>();
			foreach (StateTrackerRow row in WriteBackEngineContext.TargetData)
			{
				ids.Add(row[WriteBackEngineContext.SourceState].Id);
			}
			Entity entity = WriteBackEngineContext.SourceBusinessInfo.GetField(WriteBackEngineContext.SourceBillTracker.WriteFieldKey).Entity;
			if (entity is HeadEntity)
			{
				// Example: head table T_H with key FID and ids 101, 102 gives "T_H.FID in
				// (101,102) ".
				filter = string.Format("{2}.{0} in ({1}) ", entity.EntryPkFieldName, string.Join(",", ids.Distinct()), entity.TableName);
			}
			// 下推源单
			if (entity is EntryEntity)
			{
				// Example: entry table T_E with key FENTRYID under head T_H with key FID gives
				// "T_H.FID in (select a.FID from T_E a where a.FENTRYID in (101,102)) ", which
				// selects whole bills that own those entries.
				filter = string.Format("{4}.{0} in (select a.{0} from {1} a where a.{2} in ({3})) ", headEntity.EntryPkFieldName, entity.TableName, entity.EntryPkFieldName, string.Join(",", ids.Distinct()), headEntity.TableName);
			}
			return filter;
		}
	}

	/// <summary>
	/// 回写操作上下文
	/// </summary>
	public class WriteBackEngineContext
	{
		/// <summary>上下文</summary>
		public Context Context { get; set; }

		/// <summary>
		/// 目标单业务信息（包含从主子实体）
		/// </summary>
		public BusinessInfo TargetBusinessInfo { get; set; }

		/// <summary>目标单单据追踪设置</summary>
		public BillTrackerElement TargetBillTracker { get; set; }

		/// <summary>
		/// 目标单状态
		/// </summary>
		public BusinessStateElement TargetState { get; set; }

		/// <summary>
		/// 源单业务信息（包含从主子实体）
		/// </summary>
		public BusinessInfo SourceBusinessInfo { get; set; }

		/// <summary>
		/// 源单状态
		/// </summary>
		public BusinessStateElement SourceState { get; set; }

		/// <summary>
		/// 源单单据追踪设置
		/// </summary>
		public BillTrackerElement SourceBillTracker { get; set; }

		/// <summary>目标单数据</summary>
		public IEnumerable<StateTrackerRow> TargetData { get; set; }

		/// <summary>
		/// 状态追踪配置
		/// </summary>
		public StateTrackerElement StateTrackerSchema
		{
			get;
			set;
		}

		/// <summary>源单底层ID</summary>
		public int SourceTableId {
			// Copied into each unit by InitializeContext.
			get;
			set;
		}

		/// <summary>
		/// 当前回写操作类型
		/// </summary>
		internal WriteBackOpType CurrWriteBackOpType { get; set; }

		/// <summary>
		/// When this is null, Do skips both plug-in events.
		/// </summary>
		internal IStateTrackerPlugInProxy ServicePlugInProxy { get; set; }
	}
}
