/*
 * During a bill conversion, attaches link rows to the converted target bills that tie each target
 * row to the source rows it came from, and fills the target fields that depend on that link. Do
 * fires the plugin's create-link event, which can cancel. It then walks each link entity of the
 * target form. For each one, CreateLinkEntity sets shared instance fields (entities, properties,
 * write-back maps) that the per-row methods read, so BuildWriteFieldMap and InitFieldProperty must
 * run before CreateLinkEntityRow. Unit conversion requests are gathered per row and run in one
 * batch at the end, then the after-link event fires and a conversion log is queued.
 */
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.App.Core.Convertible.GetSourceFieldValue;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
	/// <summary>
	///  字段映射策略，生成关联关系行（生成下游单据）
	/// </summary>
	public sealed class FillLinkInfoAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
	{
		/// <summary>
		/// 上下文
		/// </summary>
		[InputProperty]
		public Context Context
		{
			get;
			set;
		}

		/// <summary>
		/// 业务流程
		/// </summary>
		[InputProperty]
		public Dictionary<FlowElement, List<LineElement>> DictFlows
		{
			get;
			set;
		}

		/// <summary>
		/// 目标单据类型
		/// </summary>
		[InputProperty]
		public string TargetBillTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// 转换规则
		/// </summary>
		[InputProperty]
		public ConvertRuleElement Rule
		{
			get;
			set;
		}

		/// <summary>
		/// 源单元数据
		/// </summary>
		[InputProperty]
		public BusinessInfo SourceBusinessInfo
		{
			get;
			set;
		}

		/// <summary>
		/// 目标单元数据
		/// </summary>
		[InputProperty]
		public BusinessInfo TargetBusinessInfo
		{
			get;
			set;
		}

		/// <summary>
		/// 字段别名字典
		/// </summary>
		[InputProperty]
		public Dictionary<string, string> DicFieldAlias
		{
			get;
			set;
		}

		/// <summary>
		/// 目标数据包
		/// </summary>
		[InputProperty]
		public ExtendedDataEntitySet TargetExtendedDataEntities
		{
			get;
			set;
		}

		/// <summary>
		/// 转换插件代理
		/// </summary>
		[InputProperty]
		public ConvertPlugInProxy EventProxy
		{
			get;
			set;
		}

		#region 外部属性
		/// <summary>
		/// 是否已生成关联关系
		/// </summary>
		[OutputProperty]
		public bool AfterCreateLink
		{
			get;
			set;
		}

		/// <summary>
		/// 转换过程中的业务行为开关
		/// </summary>
		[InputProperty]
		public OperateOption Option
		{
			get;
			set;
		}

		#endregion

		#region 变量

		/// <summary>
		/// 单位换算批量请求
		/// </summary>
		private BatchUnitConvert _batchUnitConvert;

		/// <summary>
		/// 源单编号字段
		/// </summary>
		private Field _srcBillNoField;

		/// <summary>
		/// 源单实体
		/// </summary>
		private Entity _srcEntity;

		/// <summary>
		/// 源单实体表定义
		/// </summary>
		private TableDefine _srcEntityTableDefine;

		/// <summary>
		/// Bill number property on the source row type. It stays null when the source form has no
		/// bill number field or the row type lacks it, and then no source bill numbers are
		/// collected for the target field or the log.
		/// </summary>
		private DynamicProperty _srcBillNoFieldProperty;

		/// <summary>
		/// Source header primary-key property, looked up on the first source row's type; its value
		/// becomes SBillId of each link row.
		/// </summary>
		private DynamicProperty _srcPKFieldProperty;

		/// <summary>
		/// Source entry primary-key property; source rows are grouped by its value, and the value
		/// becomes SId of each link row.
		/// </summary>
		private DynamicProperty _srcEntryPKFieldProperty;

		/// <summary>
		/// 源单业务流程字段
		/// </summary>
		private BusinessFlowField _srcBFField;

		/// <summary>
		/// Source business flow property, resolved through the field alias dictionary.
		/// FillBusinessFlowField does nothing while this is null.
		/// </summary>
		private DynamicProperty _srcBFFieldProperty;

		/// <summary>
		/// 目标单业务流程字段
		/// </summary>
		private BusinessFlowField _targetBFField;

		/// <summary>
		/// 目标实体
		/// </summary>
		private Entity _targetEntity;

		/// <summary>
		/// Row model that CreateLinkEntity points at the current target row, so UnitConvert can
		/// read that row's unit and material values.
		/// </summary>
		private DynamicRowModel _targetEntityRowModel;

		/// <summary>
		/// 目标关联实体
		/// </summary>
		private LinkEntity _targetLinkEntity;

		/// <summary>
		/// 目标关联子实体
		/// </summary>
		private Entity _targetLinkSubEntity;

		/// <summary>
		/// Property on the target row type that holds the link sub-entity collection. It is null
		/// when no target row had source rows, and then the link entity is skipped.
		/// </summary>
		private DynamicProperty _targetLinkSubEntityProperty;

		/// <summary>
		/// 目标单源单编号字段
		/// </summary>
		private SourceBillNoField _targetSrcBillNoField;

		/// <summary>
		/// 目标单源单类型字段
		/// </summary>
		private Field _targetSrcFormIdField;

		/// <summary>
		/// Properties of the link sub-entity row type, looked up by fixed names in
		/// InitFieldProperty and written by FillLinkOjb for every new link row.
		/// </summary>
		private DynamicProperty _linkFlowIdProperty;

		private DynamicProperty _linkFlowLineIdProperty;

		private DynamicProperty _linkRuleIdProperty;

		private DynamicProperty _linkSTableNameProperty;

		private DynamicProperty _linkSBillIdProperty;

		private DynamicProperty _linkSIdProperty;

		/// <summary>
		/// 按目标字段标识索引的字段映射
		/// </summary>
		private Dictionary<string, FieldMapElement> _dctFieldMapByTargetKey;

		/// <summary>
		/// 源单ID
		/// </summary>
		private string _srcFormId = "";

		/// <summary>
		/// 目标单据业务流程内码
		/// </summary>
		private Dictionary<string, SelectedLine> _dctTargetFlowIds = new Dictionary<string, SelectedLine>();

		/// <summary>
		/// 流程内码对应的数据库对象缓存
		/// </summary>
		private Dictionary<string, DynamicObject> _dctFlowDataObject = new Dictionary<string, DynamicObject>();

		/// <summary>
		/// 写相关字段映射
		/// </summary>
		private Dictionary<string, WriteFieldMap> _dctWriteFieldMap = new Dictionary<string, WriteFieldMap>();

		/// <summary>
		/// 源单编号集合
		/// </summary>
		private List<string> _lstSourceBillNo = new List<string>();

		#endregion

		/// <summary>
		/// 执行
		/// </summary>
		public override void Do()
		{
			// The bill number field may be null; InitFieldProperty checks for this before
			// resolving its property. The form id is later written into the target's source-type
			// field and used to look up the source table definition.
			_srcBillNoField = SourceBusinessInfo.GetBillNoField();
			_srcFormId = SourceBusinessInfo.GetForm().Id;
			// Case-insensitive index that keeps the first map for each target key and ignores
			// later duplicates. BuildWriteFieldMap uses it to skip related quantity fields that
			// already carry their own formula.
			_dctFieldMapByTargetKey = new Dictionary<string, FieldMapElement>(StringComparer.OrdinalIgnoreCase);
			foreach (var map in this.Configuration.FieldMaps)
			{
				if (!_dctFieldMapByTargetKey.ContainsKey(map.TargetFieldKey))
					_dctFieldMapByTargetKey[map.TargetFieldKey] = map;
			}

			var createLinkEventArgs = new CreateLinkEventArgs(
			  this.Context, this.SourceBusinessInfo, this.TargetBusinessInfo,
			  this.DicFieldAlias, this.TargetExtendedDataEntities);
			this.EventProxy.FireOnCreateLink(createLinkEventArgs);
			// On cancel, no link rows, unit conversion, after event or log are produced, and
			// AfterCreateLink is not set.
			if (createLinkEventArgs.Cancel)
			{
				// 插件取消生成关联关系
				return;
			}

			// 创建关联表
			_batchUnitConvert = new BatchUnitConvert();
			if (this.TargetBusinessInfo.GetForm().LinkSet.IsNeedLinkTable)
				this.CreateLinkEntity();
			_batchUnitConvert.UnitConvert(this.Context);
			// A fresh argument object is built for the after event rather than reusing the one the
			// plugin may have cancelled or changed.
			createLinkEventArgs = new CreateLinkEventArgs(
			  this.Context, this.SourceBusinessInfo, this.TargetBusinessInfo,
			  this.DicFieldAlias, this.TargetExtendedDataEntities);
			this.EventProxy.FireOnAfterCreateLink(createLinkEventArgs);
			AfterCreateLink = true;

			// Runs after all rows are processed because the log reads the source bill numbers
			// collected in _lstSourceBillNo.
			WriteLog();
		}

		#region 生成关联表

		/// <summary>
		/// 创建关联表
		/// </summary>
		private void CreateLinkEntity()
		{
			var lstLinkEntity = this.TargetBusinessInfo.GetForm().LinkSet.LinkEntitys;
			foreach (var linkEntity in lstLinkEntity)
			{
				// These instance fields are overwritten on every pass, so the row-level methods
				// always see the current link entity's setup.
				_targetLinkEntity = linkEntity;
				//关联子实体
				_targetLinkSubEntity = this.TargetBusinessInfo.GetEntity(linkEntity.Key);
				// 更新字段的实体
				_targetEntity = this.TargetBusinessInfo.GetEntity(linkEntity.ParentEntityKey);
				// A sub-head parent is replaced by the first target entry whose ElementType equals
				// 34, so that entry's rows are the ones that get link rows.
				if (_targetEntity is SubHeadEntity)
				{
					_targetEntity = this.TargetBusinessInfo.Entrys.FirstOrDefault(t => t.ElementType == 34);
				}
				var targetExtEntities = this.TargetExtendedDataEntities.FindByEntityKey(_targetEntity.Key);
				// A link entity whose target entity has no rows in this conversion is skipped.
				if (targetExtEntities == null || targetExtEntities.Length == 0)
				{
					continue;
				}
				_targetEntityRowModel = new DynamicRowModel(_targetEntity.Key, this.TargetBusinessInfo);
				// An empty key means the configuration maps no source entity to this target
				// entity, so the source bill head is used. A sub-head source entity is likewise
				// replaced by the bill head.
				var sourceEntityKey = this.GetSourceEntityKey(_targetEntity.Key);
				if (string.IsNullOrWhiteSpace(sourceEntityKey))
				{
					sourceEntityKey = "FBillHead";
				}

				_srcEntity = this.SourceBusinessInfo.GetEntity(sourceEntityKey);
				if (_srcEntity is SubHeadEntity)
				{
					sourceEntityKey = "FBillHead";
					_srcEntity = this.SourceBusinessInfo.GetEntity(sourceEntityKey);
				}
				var readerSrcTableDefine = new BusinessFlowMetadataReader(this.Context);
				// The table definition's TableNumber is written into STableName of every link row
				// built for this link entity.
				_srcEntityTableDefine = readerSrcTableDefine.GetTableDefine(this._srcFormId, _srcEntity.Key, true);
				// The first business-flow field of each entity, or null if there is none.
				// FillBusinessFlowField skips flow handling when either side is missing.
				_srcBFField = _srcEntity.Fields.FirstOrDefault(item => (item is BusinessFlowField)) as BusinessFlowField;
				_targetBFField = _targetEntity.Fields.FirstOrDefault(item => (item is BusinessFlowField)) as BusinessFlowField;
				// Needs _targetLinkEntity, _targetEntity and _targetLinkSubEntity set above. It
				// throws a validation exception on misconfigured write-back fields, which aborts
				// the whole conversion.
				BuildWriteFieldMap();
				InitFieldProperty(targetExtEntities);

				if (_targetLinkSubEntityProperty == null || _srcEntity == null)
				{
					// 该链接单没有配置相应的子表或没有子表关联
					continue;
				}
				foreach (var targetDataEntity in targetExtEntities)
				{
					// Row index -1 points the model at the row object itself, so UnitConvert reads
					// unit and material values from this row.
					_targetEntityRowModel.SetRowContext(targetDataEntity.DataEntity, -1);
					CreateLinkEntityRow(targetDataEntity);
				}
			}
		}

		/// <summary>
		/// 处理业务流  为目标行的业务序列赋值
		/// </summary>
		/// <param name="targetEntry">目标单关联单据分录</param>
		/// <param name="entryExtEntity">目标单关联单据分录行</param>
		/// <param name="srcFlowId">源单当前的业务流内码</param>
		/// <param name="srcLineId">源单当前的业务流线路内码</param>
		private void FillBusinessFlowField(
			Entity targetEntry,
			ExtendedDataEntity entryExtEntity,
			ref string srcFlowId,
			ref int srcLineId)
		{
			if (_srcBFFieldProperty == null)
			{
				return;
			}
			if (_targetBFField == null)
			{
				return;
			}

			// The source rows carried on the target row are read from the extended entity under
			// the shared conversion key.
			var sourceObjs = entryExtEntity[ConvertHelper.ConvSourceExtKey] as List<DynamicObject>;
			// Only the first source row's flow id is used; if the target row has no source rows,
			// the flow id is left empty.
			var firstSourceObj = sourceObjs.FirstOrDefault();
			srcFlowId = firstSourceObj == null ? string.Empty : Convert.ToString(_srcBFFieldProperty.GetValueFast(firstSourceObj));
			// Maps the source flow to the target flow and line. Results are cached per source flow
			// id, and an empty source flow id resolves to the target form's default flow.
			var selectedLine = GetSelectedLine(srcFlowId);
			string targetFlowId = selectedLine.FlowId;
			srcLineId = selectedLine.LineId;
			DynamicObject targetFlowDataObject = null;
			// Loaded flow objects are cached per target flow id across all rows and link entities.
			// An empty id loads nothing, so the target field gets an empty id and a null object.
			if (!_dctFlowDataObject.TryGetValue(targetFlowId, out targetFlowDataObject) && !string.IsNullOrWhiteSpace(targetFlowId))
			{
				//把目标流程写入到Entry同行关联主档内码
				var reader = new BusinessDataReader(this.Context);
				targetFlowDataObject = reader.LoadSingle(targetFlowId, _targetBFField.RefFormDynamicObjectType, false, null);
				_dctFlowDataObject[targetFlowId] = targetFlowDataObject;
			}
			// Both the reference id and the loaded object are set so the row carries the flow id
			// together with its data.
			_targetBFField.RefIDDynamicProperty.SetValue(entryExtEntity.DataEntity, targetFlowId);
			_targetBFField.DynamicProperty.SetValue(entryExtEntity.DataEntity, targetFlowDataObject);
		}

		/// <summary>
		/// 初始化字段属性
		/// </summary>
		/// <param name="extDataEntities"></param>
		private void InitFieldProperty(ExtendedDataEntity[] extDataEntities)
		{
			DynamicObjectType linkEntityType = _targetLinkSubEntity.DynamicObjectType;
			_linkFlowIdProperty = linkEntityType.Properties["FlowId"];
			_linkFlowLineIdProperty = linkEntityType.Properties["FlowLineId"];
			_linkRuleIdProperty = linkEntityType.Properties["RuleId"];
			_linkSTableNameProperty = linkEntityType.Properties["STableName"];
			_linkSBillIdProperty = linkEntityType.Properties["SBillId"];
			_linkSIdProperty = linkEntityType.Properties["SId"];

			// Reset so a previous link entity's values cannot carry over. They stay null if no
			// target row has source rows.
			_targetLinkSubEntityProperty = null;
			_srcBillNoFieldProperty = null;

			_targetSrcBillNoField = TargetBusinessInfo.GetField(_targetLinkEntity.SrcBillNoKey) as SourceBillNoField;
			_targetSrcFormIdField = TargetBusinessInfo.GetField(_targetLinkEntity.SrcBillTypeKey);
			// The source entry key is translated through the alias dictionary; without an alias
			// the entity key itself is the property name.
			var pkName = GetEntityPkFieldName(_srcEntity.Key);

			// Only the first target row that has at least one source row is inspected. Properties
			// found on its first source row's type are reused for every row of this link entity.
			foreach (var extEntity in extDataEntities)
			{
				var srcValues = extEntity[ConvertHelper.ConvSourceExtKey] as List<DynamicObject>;
				if (srcValues.Count == 0)
				{
					continue;
				}

				srcValues[0].DynamicObjectType.Properties.TryGetValue(SourceBusinessInfo.GetForm().PkFieldName,
					out _srcPKFieldProperty);
				srcValues[0].DynamicObjectType.Properties.TryGetValue(pkName, out _srcEntryPKFieldProperty);
				if (this._srcBillNoField != null)
				{
					srcValues[0].DynamicObjectType.Properties.TryGetValue(this._srcBillNoField.Key, out _srcBillNoFieldProperty);
				}
				if (_srcBFField != null)
				{
					_srcBFFieldProperty = ConvertHelper.GetFieldProperty(this.Context, srcValues[0].DynamicObjectType, _srcBFField.Key, SourceBusinessInfo, DicFieldAlias, true);
				}
				extEntity.DataEntity.DynamicObjectType.Properties.TryGetValue(this._targetLinkEntity.Key, out _targetLinkSubEntityProperty);

				break;
			}
		}

		private void CreateLinkEntityRow(ExtendedDataEntity targetDataEntity)
		{
			string srcFlowId = string.Empty;
			int srcFlowLineId = 0;
			this.FillBusinessFlowField(_targetEntity, targetDataEntity,
				ref srcFlowId, ref srcFlowLineId);
			var targetEntityDataObject = targetDataEntity.DataEntity;
			// Existing link rows are cleared so that running again replaces the links rather than
			// appending to them.
			var dct = _targetLinkSubEntityProperty.GetValueFast(targetEntityDataObject) as DynamicObjectCollection;
			dct.Clear();
			var sourceObjs = targetDataEntity[ConvertHelper.ConvSourceExtKey] as List<DynamicObject>;
			List<string> lstSourceBillNo = new List<string>();

			//key目标单字段key value目标单字段写回
			Dictionary<string, decimal> dictTargetRowAmounts = new Dictionary<string, decimal>();
			// Groups source rows by entry key so each distinct source entry yields one link row,
			// and drops groups whose key is DBNull. Example: source entry ids 101, 101, 102 give
			// two link rows, and only the first row of the 101 group feeds the formulas.
			var isSourceObjs = sourceObjs.GroupBy(r => _srcEntryPKFieldProperty.GetValueFast(r)).Where(t => _srcEntryPKFieldProperty.GetValueFast(t.FirstOrDefault()) != DBNull.Value).ToList();
			foreach (var item in isSourceObjs)
			{
				var sourceObj = item.FirstOrDefault();
				var linkObj = CreateLinkEntityRowObject(srcFlowId, srcFlowLineId, sourceObj, ref dictTargetRowAmounts);
				// Link row objects are built and amounts summed for every conversion type, but
				// rows are added to the collection only when pushing.
				if (Rule.ConvertType == ConvertRuleType.OrderPush)
				{
					// 下推的过程才生成关联表
					dct.Add(linkObj);
				}

				// _lstSourceBillNo gathers distinct numbers across the whole conversion for the
				// log; lstSourceBillNo gathers them only for this target row.
				if (_srcBillNoFieldProperty != null)
				{
					var sBillNo = Convert.ToString(_srcBillNoFieldProperty.GetValueFast(sourceObj));
					if (!_lstSourceBillNo.Contains(sBillNo))
					{
						_lstSourceBillNo.Add(sBillNo);
					}
					AddListValue(lstSourceBillNo, sBillNo);
				}
			}



			// 目标实体 主单有源单编码，则反写赋值
			if (_targetSrcBillNoField != null && this.Rule.ConvertType == ConvertRuleType.OrderPush)
			{
				//执行应关闭后，如果重新提交，目标单列表中的源单编号会增加，源单列表不增加，与源单列表套打联打时，导致溯源串单。 BUG_506384 关联关系中增加源单编码写入值
				string sBillsNo = string.Join(",", lstSourceBillNo);
				#region 计算源单编码最大长度
				// The cap is the field's edit length limited to 160, or 160 when the edit length
				// is not positive. Example: Editlen 50 and a joined string of 63 characters keep
				// only the first 50 characters.
				int len = 160;
				if (_targetSrcBillNoField.Editlen > 0)
					len = (_targetSrcBillNoField.Editlen > 160) ? 160 : _targetSrcBillNoField.Editlen;
				if (len < sBillsNo.Length)
					sBillsNo = sBillsNo.Substring(0, len);
				#endregion
				_targetSrcBillNoField.DynamicProperty.SetValue(targetEntityDataObject, sBillsNo);
			}
			// The source form id is written only for push conversions, like the bill number above.
			if (_targetSrcFormIdField != null && this.Rule.ConvertType == ConvertRuleType.OrderPush)
			{
				_targetSrcFormIdField.DynamicProperty.SetValue(targetEntityDataObject, _srcFormId);
			}

			//数量类字段，数据包计算后反写目标单
			foreach (var qtyField in dictTargetRowAmounts)
			{
				WriteFieldMap writeFieldMap;
				if (this._dctWriteFieldMap.TryGetValue(qtyField.Key, out writeFieldMap))
				{
					Field writeField = writeFieldMap.WriteField;
					writeField.DynamicProperty.SetValue(targetEntityDataObject, qtyField.Value);
					this.UnitConvert(targetDataEntity, writeFieldMap, qtyField.Value);
				}
			}
		}

		/// <summary>
		/// 创建关联关系行
		/// </summary>
		/// <param name="srcFlowId">源转化业务流内码</param>
		/// <param name="srcFlowLineId">源转化业务流子类型行</param>
		/// <param name="sourceObj">源材料对象</param>
		/// <param name="dictTargetRowAmounts">本轮目标行携带数量类字段集合</param>
		/// <returns>目标关联关系对象</returns>
		private DynamicObject CreateLinkEntityRowObject(string srcFlowId, int srcFlowLineId, DynamicObject sourceObj, ref Dictionary<string, decimal> dictTargetRowAmounts)
		{
			// Entry and header keys are stored as strings in SId and SBillId.
			string id = Convert.ToString(_srcEntryPKFieldProperty.GetValueFast(sourceObj));
			string billid = Convert.ToString(_srcPKFieldProperty.GetValueFast(sourceObj));
			DynamicObject linkObject = new DynamicObject(_targetLinkSubEntity.DynamicObjectType);
			this.FillLinkOjb(id, billid, srcFlowId, srcFlowLineId, linkObject);

			// Each write-back formula is evaluated on this one source row. The value goes into
			// both the current and the "Old" property of the link row and is added to the target
			// row's running total. Example: entries with 3 and 5 give link rows holding 3 and 5
			// and a target value of 8.
			foreach (var item in this._dctWriteFieldMap)
			{
				WriteFieldMap map = item.Value;
				var rowQty = this.CalcFormula(sourceObj, map.Formula);
				decimal oldRowQty = 0;
				dictTargetRowAmounts.TryGetValue(item.Key, out oldRowQty);
				oldRowQty += rowQty;
				dictTargetRowAmounts[item.Key] = oldRowQty;
				//按照单据体生成对象属性           
				map.LinkWriteFieldProperty.SetValueFast(linkObject, rowQty);
				map.LinkWriteFieldOldProperty.SetValueFast(linkObject, rowQty);
			}

			return linkObject;
		}

		/// <summary>
		/// 根据源单关联对象生成目标链接单数据包体
		/// </summary>
		/// <param name="id">源单单据体内码</param>
		/// <param name="billid">源单单据头内码</param>
		/// <param name="srcFlowId">业务流内码</param>
		/// <param name="srcFlowLineId">子类型行id</param>
		/// <param name="obj">链接单数据包体</param>
		private void FillLinkOjb(string id, string billid, string srcFlowId, int srcFlowLineId, DynamicObject obj)
		{
			// 业务流程
			_linkFlowIdProperty.SetValueFast(obj, srcFlowId);
			// With no flow id, FlowLineId is left at the new object's default value.
			if (!string.IsNullOrWhiteSpace(srcFlowId))
			{
				_linkFlowLineIdProperty.SetValueFast(obj, srcFlowLineId);
			}
			// 转换规则
			_linkRuleIdProperty.SetValueFast(obj, Rule.Id);
			// 源单表名
			_linkSTableNameProperty.SetValueFast(obj, _srcEntityTableDefine.TableNumber);
			// 源单内码
			_linkSBillIdProperty.SetValueFast(obj, billid);
			_linkSIdProperty.SetValueFast(obj, id);
		}
		private string GetSourceEntityKey(string targetEntityKey)
		{
			string sourceEntityKey = string.Empty;
			// The target entry key defaults to the bill head. A match on the sub-entry key is
			// checked second and wins if both keys match. With no match an empty string is
			// returned and the caller falls back to the bill head.
			string entryKey = string.IsNullOrWhiteSpace(Configuration.TargetEntryKey) ? "FBillHead" : Configuration.TargetEntryKey;
			if (targetEntityKey.EqualsIgnoreCase(entryKey))
			{
				sourceEntityKey = Configuration.SourceEntryKey;
			}
			if (targetEntityKey.EqualsIgnoreCase(Configuration.TargetSubEntryKey))
			{
				sourceEntityKey = Configuration.SourceSubEntryKey;
			}
			return sourceEntityKey;
		}

		/// <summary>
		/// 向字符串列表添加字符串
		/// </summary>
		private static void AddListValue(List<string> lst, string value)
		{
			// Keeps the first occurrence and its order; lookup is a linear scan.
			if (!lst.Contains(value))
				lst.Add(value);
		}

		/// <summary>
		/// 获取实体的主键字段名
		/// </summary>
		private string GetEntityPkFieldName(string entityKey)
		{
			string pkName;
			// A missing or empty alias falls back to the entity key itself.
			DicFieldAlias.TryGetValue(entityKey, out pkName);
			if (ObjectUtils.IsNullOrEmpty(pkName))
				pkName = entityKey;
			return pkName;
		}

		/// <summary>
		/// 过滤关联单需要写入的字段映射
		/// </summary>
		private void BuildWriteFieldMap()
		{
			List<Field> needWriteBackFields = new List<Field>();
			// Rebuilt for each link entity, so maps never mix fields from different target
			// entities.
			_dctWriteFieldMap = new Dictionary<string, WriteFieldMap>();
			// 构建数量类字段及其相关联的字段
			// 需要过滤掉没有携带转化公式的字段，否则单位的换算会出错
			foreach (string fieldKey in _targetLinkEntity.WriteBackFieldKeys)
			{
				// Every configured write-back key must name an existing field on the current
				// target entity; otherwise a validation exception is thrown.
				Field field = this.TargetBusinessInfo.GetField(fieldKey);
				// 目标字段应属于目标实体
				if (field == null || !field.EntityKey.EqualsIgnoreCase(_targetEntity.Key))
				{
					throw new KDExceptionValidate("",
						ResManager.LoadKDString("控制字段不存在", 
						"002002030007732", 
						SubSystemType.BOS,
						new object[0]),
						string.Format(ResManager.LoadKDString("控制字段[{0}]在关联主实体的字段列表中不存在！", "002002030007735", SubSystemType.BOS,
							new object[0]), fieldKey));
				}
				// Only decimal fields take part; other field types and repeated keys are silently
				// ignored.
				if (field is DecimalField && !_dctWriteFieldMap.Keys.Contains(fieldKey))
				{
					string formula = GetWriteBackFieldFormula(fieldKey);
					// Fields without a formula are only collected here. An exception is raised
					// below only if no field received a formula during a push conversion.
					if (string.IsNullOrWhiteSpace(formula))
					{
						needWriteBackFields.Add(field);
					}
					else
					{
						WriteFieldMap map = new WriteFieldMap();
						map.WriteField = field;
						BOSExpression exp = new BOSExpression(formula, ExpressionKind.Contains_Flag);
						map.Formula = exp;
						var targetEntityType = _targetLinkSubEntity.DynamicObjectType;
						// The link sub-entity must declare properties named after the field and
						// after the field with an "Old" suffix.
						map.LinkWriteFieldProperty = targetEntityType.Properties[field.PropertyName];
						map.LinkWriteFieldOldProperty = targetEntityType.Properties[field.PropertyName + "Old"];
						// Base quantity fields also record their controlling unit field and each
						// related quantity field with its unit and material fields. UnitConvert
						// uses these to convert the summed base quantity.
						if (field is BaseQtyField)
						{
							map.UnitField = (field.ControlField as BaseDataField);
							map.RefQtyFields = new Dictionary<QtyField, RefQtyFieldMap>();
							var refQtyFields = ((BaseQtyField)field).RefQtyFields;
							foreach (var refQty in refQtyFields)
							{
								//关联数量字段在转换规则中已配置携带公式时，无需在生成关联关系行过程中换算该字段
								FieldMapElement fieldMap = null;
								if (this._dctFieldMapByTargetKey.TryGetValue(refQty.Key, out fieldMap))
								{
									if (!string.IsNullOrWhiteSpace(fieldMap.Formula))
										continue;
								}
								RefQtyFieldMap refQtyMap = new RefQtyFieldMap();
								refQtyMap.QtyField = refQty;
								refQtyMap.UnitField = refQty.ControlField as UnitField;
								if (refQtyMap.UnitField != null)
								{
									refQtyMap.MaterialField = refQtyMap.UnitField.ControlField as BaseDataField;
								}
								// The struct is filled completely before it is stored at the next
								// step; changes made after storing would not reach the stored
								// copy.
								map.RefQtyFields[refQty] = refQtyMap;
							}
						}
						_dctWriteFieldMap[fieldKey] = map;
					}
				}
			}
			// Raised only when no decimal write-back field has a formula, some had none, and the
			// rule pushes; the message lists the names of the fields missing a formula.
			if (_dctWriteFieldMap.Count == 0 && needWriteBackFields.Count > 0 && this.Rule.ConvertType == ConvertRuleType.OrderPush)
			{
				var lstFieldName = new List<string>();
				foreach (Field field in needWriteBackFields)
				{
					lstFieldName.Add(field.Name.ToString());
				}
				throw new KDExceptionValidate("",
					ResManager.LoadKDString("控制字段缺少携带配置", 
					"002002030007738",
					SubSystemType.BOS, 
					new object[0]),
					string.Format(ResManager.LoadKDString("控制字段[{0}]未配置携带公式，请在转换规则-字段映射策略中配置！", "002002030007741", SubSystemType.BOS,
						new object[0]), string.Join(",", lstFieldName)));
			}
		}

		/// <summary>
		/// 获取字段转化携带公式
		/// </summary>
		/// <param name="fieldKey">目标字段标识</param>
		/// <returns>公式</returns>
		private string GetWriteBackFieldFormula(string fieldKey)
		{
			string retVal = string.Empty;
			// The first map whose target key matches, ignoring case, is used.
			var map = Configuration.FieldMaps.FirstOrDefault(
				item => item.TargetFieldKey.EqualsIgnoreCase(fieldKey));
			if (map != null)
			{
				// Formula modes return the formula text. Other modes return the source field key,
				// which BuildWriteFieldMap then parses as an expression. With no map the result is
				// empty.
				if (map.ValueConvertMode == ValueConvertMode.Formula || map.ValueConvertMode == ValueConvertMode.IndueFormula)
				{
					retVal = map.Formula;
				}
				else
				{
					retVal = map.SourceFieldKey;
				}
			}
			return retVal;
		}

		/// <summary>
		/// 计算单据携带转化公式
		/// </summary>
		/// <param name="sourceRow">源数据包行</param>
		private decimal CalcFormula(DynamicObject sourceRow, BOSExpression formulaExpression)
		{
			object val = null;
			var getFormulaVal = new FormulaMode();
			// The expression is evaluated on a one-row list holding only this source row, with
			// source metadata and aliases.
			getFormulaVal.DataObjects = new List<DynamicObject>() { sourceRow };
			getFormulaVal.Context = this.Context;
			getFormulaVal.FormulaExpression = formulaExpression;
			getFormulaVal.DicFieldAlias = DicFieldAlias;
			getFormulaVal.BusinessInfo = SourceBusinessInfo;
			val = getFormulaVal.SoureValue();
			// A null result converts to 0; a non-numeric result makes Convert.ToDecimal throw.
			return Convert.ToDecimal(val);
		}

		/// <summary>
		/// 目标单单位换算
		/// </summary>
		/// <param name="entryExtEntity"></param>
		/// <param name="baseQty">基本单位数量</param>
		private void UnitConvert(ExtendedDataEntity entryExtEntity, WriteFieldMap map, decimal baseQty)
		{
			// Only base quantity fields with a unit field and at least one related quantity field
			// produce requests.
			var baseQtyField = map.WriteField as BaseQtyField;
			if (baseQtyField == null)
				return;
			if (map.UnitField == null)
				return;
			if (map.RefQtyFields == null || map.RefQtyFields.Count == 0)
				return;
			// 计量单位
			var controlField = map.UnitField;
			// The base unit is read from the current target row through the row model that
			// CreateLinkEntity set before this row was processed.
			long baseUnitId = Convert.ToInt64(_targetEntityRowModel.GetFieldSimpleValue(controlField.Key));
			foreach (var refQtyKeyValue in map.RefQtyFields)
			{
				var refQtyField = refQtyKeyValue.Key;
				var refQtyFieldMap = refQtyKeyValue.Value;
				var unitField = refQtyFieldMap.UnitField;
				var materialField = refQtyKeyValue.Value.MaterialField;
				if (unitField != null && materialField != null)
				{
					// 关联的数量字段存在单位和物料
					long unitId = Convert.ToInt64(_targetEntityRowModel.GetFieldSimpleValue(unitField.Key));
					long materialId = Convert.ToInt64(_targetEntityRowModel.GetFieldSimpleValue(materialField.Key));
					// A request is registered only when the row has a positive unit id. It runs
					// later in the single batch call in Do.
					if (unitId > 0)
					{
						// 添加单位转换计算信息
						UnitConvertRequest request = new UnitConvertRequest();
						request.DataEntity = entryExtEntity.DataEntity;
						request.QtyField = refQtyField;
						request.MaterialId = materialId;
						request.BaseUnitId = baseUnitId;
						request.UnitId = unitId;
						request.BaseQty = baseQty;
						_batchUnitConvert.RegisterUnitConvertRequest(request);
					}
				}
			}

		}

		private SelectedLine GetSelectedLine(string sourceFlowId)
		{
			var selectedLine = new SelectedLine() { FlowId = string.Empty, LineId = 0 };
			// A cached entry is returned directly. Only successful lookups are cached, so a failed
			// lookup is retried for the next row with the same source flow.
			if (this._dctTargetFlowIds.TryGetValue(sourceFlowId, out selectedLine))
			{
				return selectedLine;
			}
			string targetFlowId = string.Empty;
			int lineId = 0;
			if (ReadTargetFlowId(sourceFlowId, out targetFlowId, out lineId))
			{
				selectedLine = new SelectedLine() { FlowId = targetFlowId, LineId = lineId };
				this._dctTargetFlowIds[sourceFlowId] = selectedLine;
			}
			else
			{
				selectedLine = new SelectedLine() { FlowId = string.Empty, LineId = 0 };
			}
			return selectedLine;
		}

		/// <summary>
		/// 帮助取得当前要设置给目标单据的业务流程（源单无业务流程时）。
		/// </summary>
		/// <param name="sourceFlowId">源业务流程(FlowId)</param>
		/// <param name="targetFlowId">目标业务流程（ToBillFlowId)</param>
		private bool ReadTargetFlowId(string sourceFlowId, out string targetFlowId, out int lineId)
		{
			targetFlowId = string.Empty;
			lineId = 0;
			// With no source flow, the target form's default flow is used and the line id stays 0.
			if (string.IsNullOrWhiteSpace(sourceFlowId))
			{
				targetFlowId = this.LoadDefaultBusinessFlow();
				return true;
			}
			FlowElement flowElement = null;
			List<LineElement> sourceLines = new List<LineElement>();
			foreach (var selLine in this.DictFlows)
			{
				if (selLine.Key.Id.EqualsIgnoreCase(sourceFlowId))
				{
					flowElement = selLine.Key;
					sourceLines = selLine.Value;
					break;
				}
			}
			// The default flow is also used when the source flow is not among DictFlows or has no
			// lines.
			if (flowElement == null || sourceLines == null || sourceLines.Count == 0)
			{
				targetFlowId = this.LoadDefaultBusinessFlow();
				return true;
			}
			// Only the first line of the flow is used, and its line id is returned even if the
			// target flow is later replaced by the default.
			var sourceLine = sourceLines[0];
			lineId = sourceLine.LineId;
			if (!flowElement.TryGetTargetBillFlowId(sourceLine, ref targetFlowId))
			{
				return false;
			}
			if (!string.IsNullOrWhiteSpace(targetFlowId))
			{
				return true;
			}

			targetFlowId = this.LoadDefaultBusinessFlow();
			return true;
		}

		/// <summary>
		/// 帮助取得默认的业务流程
		/// </summary>
		private string LoadDefaultBusinessFlow()
		{
			var reader = new BusinessFlowMetadataReader(this.Context);
			// Returns the first flow found for the target form and TargetBillTypeId, or empty when
			// there is none.
			var lstFlow = reader.GetBusinessFlow(this.TargetBusinessInfo.GetForm().Id, this.TargetBillTypeId, true);
			if (lstFlow.Count > 0)
			{
				return lstFlow[0];
			}
			return string.Empty;
		}

		/// <summary>
		/// 输出关联关系日志
		/// </summary>
		private void WriteLog()
		{
			// The log is written by a queued task, not inside Do. Failures are only reported
			// through the completion callback, so they do not affect the conversion.
			MainWorker.QuequeTask(this.Context,
				() =>
				{
					ILogService srv = ServiceHelper.GetService<ILogService>();
					// 操作类型为：转换
					string convertTypeValue = string.Empty;
					if (this.Option != null)
					{
						this.Option.TryGetVariableValue<string>("ConvertType", out convertTypeValue);
					}
					// The operation name comes from the "ConvertType" option variable; without an
					// Option it is looked up with an empty value.
					string operateName = ConvertConst.GetChineseName(convertTypeValue);
					string sourceBillName = this.SourceBusinessInfo.GetForm().Name.ToString();
					string targetBillName = this.TargetBusinessInfo.GetForm().Name.ToString();
					List<LogObject> lstLog = new List<LogObject>();
					// One log entry is written per distinct source bill number collected across
					// all target rows; with none, an empty list is sent.
					foreach (var sourceBillNo in this._lstSourceBillNo)
					{
						// {0}为单据编号，{1}为源单名称，{2}为目标单名称
						string logDescription = string.Format(ResManager.LoadKDString("编号为“{0}”的{1}，生成{2}", "002002030032995", SubSystemType.BOS,
							new object[0]), sourceBillNo, sourceBillName, targetBillName);

						LogObject log = new LogObject
						{
							Description = logDescription,
							OperateName = operateName,
							ObjectTypeId = this.SourceBusinessInfo.GetForm().Id,
							SubSystemId = this.SourceBusinessInfo.GetForm().SubsysId,
							Environment = OperatingEnvironment.OuterInclude // 单据转换由外部调用包含
						};
						lstLog.Add(log);
					}
					srv.BatchWriteLog(this.Context, lstLog);
				},
				(ar) =>
				{
					if (!ar.Success && ar.Exception != null)
					{
						Logger.Error("产生单据转换日志", "产生单据转换日志出错。", ar.Exception);
					}
				}
				);
		}

		#endregion

		#region struct WriteFieldMap
		/// <summary>
		/// Describes one decimal write-back field: its source formula, its current and "Old"
		/// properties on the link row, and for base quantities the unit field and related quantity
		/// fields to convert.
		/// </summary>
		private struct WriteFieldMap
		{
			public Field WriteField { get; set; }

			public BOSExpression Formula { get; set; }

			public DynamicProperty LinkWriteFieldProperty { get; set; }

			public DynamicProperty LinkWriteFieldOldProperty { get; set; }

			public BaseDataField UnitField { get; set; }

			public Dictionary<QtyField, RefQtyFieldMap> RefQtyFields { get; set; }
		}

		/// <summary>
		/// Holds a related quantity field with its unit field and the material field that controls
		/// that unit; both may be null, which makes UnitConvert skip the field.
		/// </summary>
		private struct RefQtyFieldMap
		{
			public QtyField QtyField { get; set; }

			public UnitField UnitField { get; set; }

			public BaseDataField MaterialField { get; set; }
		}
		#endregion
	}

}
