/*
 * Turns the rows of import DataTables into entity objects, and also holds helpers for export. The
 * export helpers mask hidden cells with "***", shorten sheet names, read display formats and
 * export-group settings, and mask values through cached rules. BuildDynamicFromDataSet first
 * prepares shared state: related rows, allowed orgs, id/number maps, the main org field and map,
 * and flex data. It then hands each top row to BuildDynamicObject. BuildDynamicObject fills one
 * entity with FillSingalEntryData, recurses into child rows, and collects results per entity key.
 * Column setters take the column index by ref so that a field spread over several columns can move
 * the loop past its extra columns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core.CvpManage;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.OSS.Enums;
using Kingdee.BOS.BusinessEntity.OSS.LogModel;
using Kingdee.BOS.Core.Cvp.Mk;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.OSS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Cloud;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.InputOutput;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.InputOutput
{
	public partial class InputOutputLib : IInOutDataService
	{
		/// <summary>
		/// Writes "***" into every column that belongs to the field. It advances index by the
		/// number of columns the field takes beyond its first, so the caller's own increment lands
		/// on the next field.
		/// </summary>
		private void SetNoViewRowValue(DataRow row, Kingdee.BOS.Core.Metadata.FieldElement.Field field, ref int index)
		{
			// Only an import layout has one column per language. In other cases a multi-language
			// field falls through to the single-column branch at the end.
			if (isForImport && field is MultiLangTextField)
			{
				foreach (LanguageInfo lang in langs)
				{
					string columnName = InputOutputHelper.GetColumnName(field, lang.LocaleId.ToString());
					if (row.Table.Columns.Contains(columnName))
					{
						row[columnName] = "***";
					}
				}
				// With 3 languages the field spans 3 columns, so index moves by 2.
				index += langs.Count - 1;
			}
			else if (field is LotField)
			{
				// Each lot column is written only if it exists. Index still moves by exactly one.
				if (row.Table.Columns.Contains(field.Key))
				{
					row[field.Key] = "***";
				}
				string textColumnName = InputOutputHelper.GetColumnName(field, "Text");
				if (row.Table.Columns.Contains(textColumnName))
				{
					row[textColumnName] = "***";
				}
				string nameColumnName = InputOutputHelper.GetColumnName(field, "Name");
				if (row.Table.Columns.Contains(nameColumnName))
				{
					row[nameColumnName] = "***";
				}
				index++;
			}
			else if (field is BaseDataField || field is BillTypeField)
			{
				// Unlike the lot branch there is no Contains check, so both the code column and
				// the Name column must be present. Otherwise the DataRow indexer throws.
				row[field.Key] = "***";
				row[InputOutputHelper.GetColumnName(field, "Name")] = "***";
				index++;
			}
			else if (field is RelatedFlexGroupField)
			{
				RelatedFlexGroupField relatedFlexGroupField = field as RelatedFlexGroupField;
				BusinessInfo relateFlexBusinessInfo = relatedFlexGroupField.RelateFlexBusinessInfo;
				foreach (Kingdee.BOS.Core.Metadata.FieldElement.Field flexField in relateFlexBusinessInfo.GetFieldList())
				{
					// FOpCode has no column of its own, so it is skipped without consuming an
					// index.
					if (flexField.Key.EqualsIgnoreCase("FOpCode"))
					{
						continue;
					}
					if (flexField is BaseDataField)
					{
						row[InputOutputHelper.GetFlexColumnName(field, flexField)] = "***";
						row[InputOutputHelper.GetFlexColumnName(field, flexField, "Name")] = "***";
						index += 2;
					}
					else
					{
						row[InputOutputHelper.GetFlexColumnName(field, flexField)] = "***";
						index++;
					}
				}
				// This removes the extra step counted for the field's first column. For example, a
				// base data subfield (+2) and a plain subfield (+1) give +3, and 98 brings it to
				// +2: three columns, of which the caller's increment covers the first.
				index--;
			}
			else
			{
				// A plain field takes one column, so index is left unchanged.
				row[field.Key] = "***";
			}
		}

		/// <summary>
		/// Both separators are '*'. The result is true when the text after the first '*' is exactly
		/// "Split". For example, "FQty*Split" is true, while "FQty" and "FQty*Other" are false.
		/// </summary>
		private bool IsSpiltCol(string colKey)
		{
			string[] segments = colKey.Split('*', '*');
			if (segments.Length > 1 && segments[1] == "Split")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps the last 31 characters, the Excel sheet name limit. A 40-character name becomes
		/// Substring(9, 31).
		/// </summary>
		private string TableNameToSheetName(string tableName)
		{
			if (tableName.Length <= 31)
			{
				return tableName;
			}
			return tableName.Substring(tableName.Length - 31, 31);
		}

		/// <summary>
		/// Returns an empty string when there is no layout, no appearance for the field, or a blank
		/// display format.
		/// </summary>
		private string GetFormatString(Kingdee.BOS.Core.Metadata.FieldElement.Field field)
		{
			string formatString = string.Empty;
			if (!ObjectUtils.IsNullOrEmpty(_layOutInfo))
			{
				FieldAppearance fieldAppearance = _layOutInfo.GetFieldAppearance(field.Key);
				if (!ObjectUtils.IsNullOrEmpty(fieldAppearance))
				{
					formatString = (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldAppearance.DisplayFormatString) ? "" : fieldAppearance.DisplayFormatString);
				}
			}
			return formatString;
		}

		/// <summary>
		/// A platform-wide deny comes first and returns false. Otherwise the per-user setting is
		/// stored under "ExportSetting" plus the hash of the upper-cased form id. A missing or
		/// blank exportGroup entry counts as true. Any other text goes through Convert.ToBoolean,
		/// which throws for text other than "true" or "false".
		/// </summary>
		private static bool GetIsExportGroupField(Context ctx, BusinessInfo businessInfo)
		{
			if (!GetGlobalIsExportGroup(ctx))
			{
				return false;
			}
			string regValue = new UserParameterService().Load(ctx, "ExportSetting" + businessInfo.GetForm().Id.ToUpperInvariant().GetHashCode(), ctx.UserId);
			JSONArray exportSettings = new JSONArray(regValue);
			string exportGroup = GetValuebyKey(exportSettings, "exportGroup");
			if (string.IsNullOrWhiteSpace(exportGroup))
			{
				return true;
			}
			return Convert.ToBoolean(exportGroup);
		}

		/// <summary>
		/// A missing DenyExportGroup parameter (null) means exporting groups is allowed.
		/// </summary>
		private static bool GetGlobalIsExportGroup(Context ctx)
		{
			SystemParameterService systemParameterService = new SystemParameterService();
			object denyExportGroup = systemParameterService.GetParamter(ctx, 0L, 0L, "BOS_PlatformConfig", "DenyExportGroup");
			if (denyExportGroup != null && Convert.ToBoolean(denyExportGroup))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Scans in order and returns the value of the first element whose "key" matches. Each
		/// element must be a dictionary. A null array or no match gives an empty string.
		/// </summary>
		private static string GetValuebyKey(JSONArray jsonArray, string key)
		{
			string result = string.Empty;
			if (jsonArray == null)
			{
				return result;
			}
			for (int i = 0; i < jsonArray.Count; i++)
			{
				Dictionary<string, object> setting = jsonArray[i] as Dictionary<string, object>;
				if (setting["key"] != null && setting["key"].ToString() == key)
				{
					result = ObjectUtils.Object2String(setting["value"]);
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the input unchanged only when both the value and mkType are empty. Otherwise it
		/// runs the value through the mask services for mkType and returns the result.
		/// </summary>
		private object GetMskValue(object inputData, string mkType)
		{
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(inputData) && ObjectUtils.IsNullOrEmptyOrWhiteSpace(mkType))
			{
				return inputData;
			}
			List<AbstractCvpMkService> mkServices;
			// On a cache miss the rule is loaded. It is cached only when it has rules, so a type
			// without rules is looked up again on every call.
			if (!dicService.TryGetValue(mkType, out mkServices))
			{
				CvpMkRuleInfo mkRule = new CvpMkService().GetMkRule(_cxt, mkType);
				if (mkRule != null && mkRule.MkRules != null && mkRule.MkRules.Count > 0)
				{
					mkServices = CvpMkServiceContainer.GetCvpMkServices(mkRule.MkRules);
					dicService.TryAdd(mkType, mkServices);
				}
			}
			// The flag makes the behavior log go out at most once for this instance, on the first
			// masking call.
			if (!_isUploadLog)
			{
				_isUploadLog = true;
				WriteMkLog();
			}
			if (mkServices != null && mkServices.Count > 0)
			{
				// Services are chained in list order. With services A then B, the result is
				// B.Execute(A.Execute(inputData)).
				return mkServices.Aggregate(inputData, (object current, AbstractCvpMkService s) => s.Execute(current));
			}
			return inputData;
		}

		/// <summary>
		/// Queues the log write on a worker, so the caller does not wait. The log is only written
		/// when behavior log 188 is enabled. Failures go to the error log instead of being thrown.
		/// </summary>
		private void WriteMkLog()
		{
			if (_cxt == null)
			{
				return;
			}
			MainWorker.QuequeTask(_cxt, delegate
			{
				string productVersion = ServiceFactory.GetDataCenterService(_cxt).GetProductVersion(_cxt);
				IOSLogService service = ServiceFactory.GetService<IOSLogService>(_cxt);
				if (service.IsOpen(_cxt, LogType.UserBehavior, 188))
				{
					// Adds a "+" in front of any offset that is not negative. For example,
					// "08:00:00" becomes "+08:00:00".
					string utcOffset = _cxt.CurrentUserTimeZone.UtcOffset.ToString();
					UserBehaviorLog behaviorLog = new UserBehaviorLog(188, _cxt.KDPassportId)
					{
						ErpUserName = _cxt.UserName,
						GSessionId = _cxt.Gsid,
						GDCID = _cxt.GDCID,
						DBID = _cxt.DBId,
						DBName = _cxt.DataCenterName,
						TimeZone = (utcOffset.StartsWith("-") ? utcOffset : ("+" + utcOffset)),
						ProductVersion = productVersion,
						OperateType = CvpMkShowType.Application.ToString(),
						PrePageId = ""
					};
					service.Put(_cxt, behaviorLog);
				}
			}, delegate(AsynResult ar)
			{
				if (!ar.Success && ar.Exception != null)
				{
					Logger.Error("BOS", "InputOutputLib.WriteMkLog is error", ar.Exception);
				}
			});
		}

		/// <summary>
		/// Returns null as soon as result holds any entries after building related rows or the id
		/// maps. The maps and the flex data are stored in fields that the setters read later.
		/// </summary>
		public ExtendedDataEntitySet BuildDynamicFromDataSet(Context ctx, InputOutputParameter parameter, ref IOperationResult result)
		{
			Dictionary<string, RelateRowData> relateRows = BuildRelateData(parameter, result);
			if (result.OperateResult.Count > 0)
			{
				return null;
			}
			BusinessInfo info = parameter.Info;
			_allowDefineOrgList = InputOutputHelper.GetAllowDefineOrgList(info, ctx);
			using (new MyTimer(ResManager.LoadKDString("生成内码与编码的映射表 耗时 ={0} ms", "002002030007810", SubSystemType.BASE)))
			{
				_numAndIDMapList = InputOutputHelper.GetIdAndNumMapList(ctx, parameter, relateRows, ref result, out _mainOrgField, out _orgMap);
			}
			if (result.OperateResult.Count > 0)
			{
				return null;
			}
			using (new MyTimer(ResManager.LoadKDString("获取弹性域对应的数据包,总耗时={0} ms", "002002030007813", SubSystemType.BASE)))
			{
				_flexDicList = InputOutputHelper.InitFlexMap(parameter.Info, ctx);
			}
			ExtendedDataEntitySet extendedDataEntitySet = new ExtendedDataEntitySet();
			Dictionary<string, List<ExtendedDataEntity>> entitiesByKey = new Dictionary<string, List<ExtendedDataEntity>>();
			InputBuildParameter buildParameter = new InputBuildParameter
			{
				ctx = ctx,
				Ids = relateRows.Keys.ToArray(),
				extendedDataEntitySet = entitiesByKey,
				InputOuputParameter = parameter
			};
			using (new MyTimer(ResManager.LoadKDString("构造对应业务对象的实体 耗时 ={0} ms", "002002030007816", SubSystemType.BASE)))
			{
				// Only top-level keys are walked here. Child rows are built recursively inside
				// BuildDynamicObject.
				foreach (string rowId in relateRows.Keys)
				{
					RelateRowData relateRowData = relateRows[rowId];
					// A row the user may not create for its org gets an error. The row is skipped
					// and the loop goes on.
					if (!CanCreatObject(info, relateRowData.Row))
					{
						string formatMessage = MessageFormat.NoDefineRightMsg(relateRowData.Row.Table.TableName, Convert.ToString(relateRowData.Row[0]));
						InputOutputHelper.AddErrOperationResult(formatMessage, ResManager.LoadKDString("组织控制", "002002030007819", SubSystemType.BASE), result);
						continue;
					}
					// BeginInit and EndInit bracket exactly one object build, together with its
					// children.
					buildParameter.BuildRole.BeginInit();
					ExtendedDataEntity extendedDataEntity = BuildDynamicObject(ctx, buildParameter, relateRowData, info, result);
					InitModifyerInfo(parameter.Info, extendedDataEntity.DataEntity, ctx);
					buildParameter.BuildRole.EndInit();
				}
			}
			// Lists are grouped by entity key and copied into the returned set only after every
			// row has been built.
			foreach (KeyValuePair<string, List<ExtendedDataEntity>> keyAndEntities in entitiesByKey)
			{
				extendedDataEntitySet.AddExtendedDataEntities(keyAndEntities.Key, keyAndEntities.Value.ToArray());
			}
			return extendedDataEntitySet;
		}

		/// <summary>
		/// Builds one row and then its children depth-first. Each successfully filled object is
		/// appended to the list for its entity key. Children are still built even if this row
		/// failed. Returns the filled object, or null when filling stopped before one was created.
		/// </summary>
		private ExtendedDataEntity BuildDynamicObject(Context ctx, InputBuildParameter buildParameter, RelateRowData relateRow, BusinessInfo businessInfo, IOperationResult result)
		{
			DataRow row = relateRow.Row;
			int headIndex = row.Table.Rows.IndexOf(row);
			Entity entity = businessInfo.GetEntity(relateRow.EntryKey);
			BuildResultWrapper buildResultWrapper = new BuildResultWrapper
			{
				CurrentRow = relateRow,
				Entry = entity,
				HeadIndex = headIndex,
				Result = result,
				Info = buildParameter.InputOuputParameter.Info
			};
			if (entity.ElementType == MetaDataType.Head)
			{
				// The main org is reset for every head row. Child rows, built right after it, then
				// see this head's org rather than the previous one's.
				_mainOrgId = null;
				if (_mainOrgField != null && _orgMap != null)
				{
					string mainOrgNumber = Convert.ToString(row[_mainOrgField.Key]);
					_mainOrgId = IdAndNumberConvertLib.GetOrgId(_orgMap, mainOrgNumber);
				}
			}
			if (FillSingalEntryData(ctx, buildParameter, buildResultWrapper))
			{
				ExtendedDataEntity entityObjExtend = buildResultWrapper.EntityObjExtend;
				List<ExtendedDataEntity> entities = null;
				if (buildParameter.extendedDataEntitySet.TryGetValue(entity.Key, out entities))
				{
					entities.Add(entityObjExtend);
				}
				else
				{
					entities = new List<ExtendedDataEntity>();
					entities.Add(entityObjExtend);
					buildParameter.extendedDataEntitySet.Add(entity.Key, entities);
				}
			}
			foreach (RelateRowData childRow in relateRow.ChildRows)
			{
				BuildDynamicObject(ctx, buildParameter, childRow, businessInfo, result);
			}
			return buildResultWrapper.EntityObjExtend;
		}

		/// <summary>
		/// Column 0 holds the sequence number. Head fields start at column 1 and entry fields at
		/// column 2. Returns false for an empty sequence, or when GetAndCheckObj gives null, in
		/// which case no error is added here. Setters that log errors still leave the result true.
		/// </summary>
		private bool FillSingalEntryData(Context ctx, InputBuildParameter parameter, BuildResultWrapper buildResult)
		{
			int firstFieldColumn;
			bool result = false;
			DataRow row = buildResult.CurrentRow.Row;
			DataTable table = row.Table;
			Entity entry = buildResult.Entry;
			int rowIndex = table.Rows.IndexOf(row);
			IOperationResult operationResult = buildResult.Result;
			object seq = row[0];
			firstFieldColumn = ((entry.ElementType == MetaDataType.Head) ? 1 : 2);
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(seq))
			{
				string entryInfo = $"{entry.Name}({entry.Key})";
				// rowIndex is the zero-based position of the row in its DataTable.
				string formatMessage = string.Format(ResManager.LoadKDString("实体{0}第{1}行存在非法序号的序号", "002002030007822", SubSystemType.BASE), entryInfo, rowIndex);
				InputOutputHelper.AddErrOperationResult(formatMessage, ResManager.LoadKDString("非法序号", "002002030007825", SubSystemType.BASE), operationResult);
				buildResult.SucussStatue = false;
				return result;
			}
			DynamicObject andCheckObj = GetAndCheckObj(buildResult, parameter.mainOrgField, parameter.BuildRole, rowIndex, seq);
			if (andCheckObj == null)
			{
				return result;
			}
			ExtendedDataEntity extendedDataEntity = new ExtendedDataEntity(andCheckObj, buildResult.HeadIndex, rowIndex);
			extendedDataEntity["Index"] = seq;
			buildResult.EntityObjExtend = extendedDataEntity;
			for (int i = firstFieldColumn; i < table.Columns.Count; i++)
			{
				string columnName = table.Columns[i].ColumnName;
				// Fields are matched case-insensitively by the key taken from the column name.
				// Columns that match no field are skipped one at a time.
				string key = InputOutputHelper.GetFieldKey(columnName);
				Kingdee.BOS.Core.Metadata.FieldElement.Field field = entry.Fields.FirstOrDefault(delegate(Kingdee.BOS.Core.Metadata.FieldElement.Field p)
				{
					return p.Key.EqualsIgnoreCase(key);
				});
				// Only fields open to import, or required ones, are written. A setter may move i
				// past its extra columns.
				if (field != null && (field.IsImportFieldControl() || field.IsMustInput()))
				{
					if (field is RelatedFlexGroupField)
					{
						SetFlexValue(field, buildResult, parameter, ref i);
					}
					else if (field is MultiLangTextField)
					{
						SetMultiLangTextFieldValue(ctx, field, buildResult, parameter, ref i);
					}
					else
					{
						SetValue(field, buildResult, ref i);
					}
				}
			}
			result = true;
			return result;
		}

		/// <summary>
		/// The order of the checks decides which setter handles a field that matches more than one
		/// type. Any type not listed goes to the generic converter.
		/// </summary>
		private void SetValue(Kingdee.BOS.Core.Metadata.FieldElement.Field field, BuildResultWrapper wrapper, ref int index)
		{
			if (field is BillTypeField)
			{
				SetBillTypeFieldValue(field as BillTypeField, wrapper, ref index);
			}
			else if (field is BaseDataField)
			{
				SetBaseDataFieldValue(field, wrapper, ref index);
			}
			else if (field is MulBaseDataField)
			{
				SetMulBaseDataFieldValue(field, wrapper, ref index);
			}
			else if (field is ItemClassTypeField)
			{
				SetItemClassTypeValue(field, wrapper, ref index);
			}
			else if (field is ComboField)
			{
				SetComboFieldValue(field, wrapper, ref index);
			}
			else
			{
				ConvertValueAndSet(field, wrapper, ref index);
			}
		}

		/// <summary>
		/// The cell text is matched case-insensitively against item captions, and the matched
		/// item's value is stored. Raw text is stored only when the enum has no items. If items
		/// exist but none match, nothing is set and no error is added.
		/// </summary>
		private static void SetComboFieldValue(Kingdee.BOS.Core.Metadata.FieldElement.Field field, BuildResultWrapper wrapper, ref int index)
		{
			string value = Convert.ToString(wrapper.CurrentRow.Row[index]);
			ComboField comboField = field as ComboField;
			EnumObject enumObject = (EnumObject)comboField.EnumObject;
			EnumItem enumItem = enumObject.Items.FirstOrDefault((EnumItem p) => p.Caption.ToString().EqualsIgnoreCase(value));
			if (enumItem != null)
			{
				field.DynamicProperty.SetValue(wrapper.EntityObjExtend.DataEntity, enumItem.Value);
			}
			else if (enumObject.Items.Count == 0)
			{
				field.DynamicProperty.SetValue(wrapper.EntityObjExtend.DataEntity, value);
			}
		}

		/// <summary>
		/// A blank cell sets nothing. A name is matched case-insensitively against the lookup list
		/// and the form id is stored. An unknown name adds an error.
		/// </summary>
		private void SetItemClassTypeValue(Kingdee.BOS.Core.Metadata.FieldElement.Field field, BuildResultWrapper wrapper, ref int index)
		{
			ItemClassTypeField itemClassTypeField = field as ItemClassTypeField;
			string value = Convert.ToString(wrapper.CurrentRow.Row[index]);
			string tableName = InputOutputHelper.GetTableName(wrapper.Entry);
			object seq = wrapper.EntityObjExtend["Index"];
			DynamicObject dataEntity = wrapper.EntityObjExtend.DataEntity;
			if (!string.IsNullOrWhiteSpace(value))
			{
				List<LookUpObject> lookUpObjectList = itemClassTypeField.LookUpObjectList;
				LookUpObject lookUpObject = (from p in lookUpObjectList
				where p.Name.EqualsIgnoreCase(value)
				select p).FirstOrDefault();
				if (lookUpObject == null)
				{
					string formatMessage = MessageFormat.illegalTypeMsg(tableName, seq, field.Name);
					InputOutputHelper.AddErrOperationResult(formatMessage, ResManager.LoadKDString("多类别基础资料", "002002030007774", SubSystemType.BASE), wrapper.Result);
				}
				else
				{
					field.DynamicProperty.SetValue(dataEntity, lookUpObject.FormId);
				}
			}
		}

		/// <summary>
		/// The linked base data field must already hold a value on this entity, so its column has
		/// to come earlier. InitFlexMap reads the flex columns and moves index. The flex object is
		/// chosen from the data preloaded in _flexDicList. It is stored, as both object and id,
		/// only when the base data has in-use flex items and the dimensions pass
		/// CheckFlexDimension. Otherwise it is left unset without an error.
		/// </summary>
		private void SetFlexValue(Kingdee.BOS.Core.Metadata.FieldElement.Field field, BuildResultWrapper buildWrapper, InputBuildParameter parameter, ref int index)
		{
			DynamicObject dataEntity = buildWrapper.EntityObjExtend.DataEntity;
			object seq = buildWrapper.EntityObjExtend["Index"];
			BusinessInfo info = buildWrapper.Info;
			DataRow row = buildWrapper.CurrentRow.Row;
			RelatedFlexGroupField relatedFlexGroupField = field as RelatedFlexGroupField;
			string tableName = InputOutputHelper.GetTableName(buildWrapper.Entry);
			BusinessInfo relateFlexBusinessInfo = relatedFlexGroupField.RelateFlexBusinessInfo;
			string relatedBaseDataFlexGroupField = relatedFlexGroupField.RelatedBaseDataFlexGroupField;
			BOSDynamicRow bOSDynamicRow = new BOSDynamicRow(dataEntity, buildWrapper.Entry.Key, info);
			if (!bOSDynamicRow.TryGetMember(relatedBaseDataFlexGroupField, out object baseDataValue))
			{
				return;
			}
			BaseDataField baseDataField = info.GetField(relatedBaseDataFlexGroupField) as BaseDataField;
			dynamic baseData = baseDataValue;
			DynamicObject baseDataObject = baseData.ActiveObject as DynamicObject;
			Dictionary<Kingdee.BOS.Core.Metadata.FieldElement.Field, string> flexValues = InputOutputHelper.InitFlexMap(field, ref index, row, relateFlexBusinessInfo);
			if (flexValues.Count == 0 || baseDataObject == null)
			{
				return;
			}
			DynamicObject[] flexObjects = _flexDicList[field];
			DynamicObject flexObject = MathFlexObject(flexObjects, flexValues);
			if (flexObject == null)
			{
				string formatMessage = MessageFormat.NoFindMathFlexDataMsg(tableName, seq, field.Key);
				InputOutputHelper.AddErrOperationResult(formatMessage, ResManager.LoadKDString("弹性域赋值", "002002030007828", SubSystemType.BASE), buildWrapper.Result);
				return;
			}
			int period = -1;
			int item = -1;
			List<DynamicObject> inUseFlexItemInfo = baseDataField.Controller.GetInUseFlexItemInfo(parameter.ctx, info, relatedFlexGroupField, baseDataObject, "", ref period, ref item);
			if (inUseFlexItemInfo != null && inUseFlexItemInfo.Count > 0 && CheckFlexDimension(flexValues, inUseFlexItemInfo))
			{
				relatedFlexGroupField.DynamicProperty.SetValue(dataEntity, flexObject);
				relatedFlexGroupField.RefIDDynamicProperty.SetValue(dataEntity, flexObject["Id"]);
			}
		}

		private void SetBillTypeFieldValue(BillTypeField field, BuildResultWrapper wrapper, ref int index)
		{
			string billTypeNumber = Convert.ToString(wrapper.CurrentRow.Row[index]);
			string tableName = InputOutputHelper.GetTableName(wrapper.Entry);
			string seq = Convert.ToString(wrapper.EntityObjExtend["Index"]);
			DynamicObject dataEntity = wrapper.EntityObjExtend.DataEntity;
			// The number column is followed by a Name column, which this increment consumes.
			index++;
			if (!string.IsNullOrWhiteSpace(billTypeNumber))
			{
				List<DynamicObject> billTypeInfo = field.BillTypeInfo;
				// The number is matched case-insensitively in the field's bill types. Only the
				// reference id is set. An unknown number adds an error.
				DynamicObject billType = (from p in billTypeInfo
				where p["Number"].ToString().EqualsIgnoreCase(billTypeNumber)
				select p).FirstOrDefault();
				if (billType == null)
				{
					string formatMessage = MessageFormat.NoFindBillTypeDataMsg(tableName, seq, field.Key, billTypeNumber);
					InputOutputHelper.AddErrOperationResult(formatMessage, ResManager.LoadKDString("单据类型字段赋值", "002002030007831", SubSystemType.BASE), wrapper.Result);
				}
				else
				{
					field.RefIDDynamicProperty.SetValue(dataEntity, billType["Id"]);
				}
			}
		}
	}
}
