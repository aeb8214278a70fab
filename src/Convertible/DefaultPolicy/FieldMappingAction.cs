/*
 * Copies values from source bill rows into target data entities during a bill conversion,
 * following the field maps of the default conversion policy. Do builds one rule per usable field
 * map and groups the rules by target entity. PrepareMappinRule gives each rule's mapping object a
 * value-reading delegate chosen by its value-convert mode. For each target row, Do reads the value
 * from the source rows stored under ConvertHelper.ConvSourceExtKey, lets plug-ins change or cancel
 * it, and passes it to a mapping object specific to the target field type. Base-data,
 * decimal-scale and multi-language work is queued on shared batch objects during the loop and run
 * after it, and the material carry failures recorded per row are then reported through
 * ConvertTakeData.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.App.Core.Convertible.MappingHelper;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.App.Core.Convertible.GetSourceFieldValue;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
	/// <summary>
	/// Properties marked InputProperty are read by Do. The two also marked OutputProperty are
	/// reassigned by it: the entity set after the after-mapping event, and the carry data in
	/// AnalyzeTakeFail2.
	/// </summary>
	public sealed class FieldMappingAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
	{
		/// <summary>
		/// 表单的Context
		/// </summary>
		[InputProperty]
		public Context Context { get; set; }
		/// <summary>
		/// Metadata of the source form, used to resolve source field keys, entities, formula
		/// variables and the document status field.
		/// </summary>
		[InputProperty]
		public BusinessInfo SourceBusinessInfo { get; set; }
		[InputProperty]
		public BusinessInfo TargetBusinessInfo { get; set; }

		/// <summary>
		/// Maps source field keys such as "&lt;field&gt;.FNumber" to the names of columns in source
		/// rows. It is used for property lookup and to read the material number in AnalyzeTakeFail.
		/// </summary>
		[InputProperty]
		public Dictionary<string, string> DicFieldAlias { get; set; }

		/// <summary>
		/// Fires the before, per-value and after field-mapping plug-in events.
		/// </summary>
		[InputProperty]
		public ConvertPlugInProxy EventProxy { get; set; }

		/// <summary>
		/// Target rows grouped by entity key. Each row carries its list of source rows under
		/// ConvertHelper.ConvSourceExtKey.
		/// </summary>
		[InputProperty, OutputProperty]
		public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }

		[InputProperty]
		public OperateOption Option { get; set; }

		/// <summary>
		/// May arrive null. AnalyzeTakeFail2 passes it to ConvertTakeHelper.AddTakeFail and stores
		/// the result.
		/// </summary>
		[InputProperty, OutputProperty]
        public ConvertTakeDataInfo ConvertTakeData { get; set; }

		public override void Do()
		{
			#region 变量声明

			// Maps with a blank formula (Formula or Custom mode) or a blank source key (other
			// modes) are dropped. So are maps whose target field is unknown or fails
			// IsConvertToteControl.
			List<MappingRule> mappings = BuildMappingRules();

			#endregion

			// Grouping by target entity key lets each entity's rows be looked up once for all of
			// its rules.
			var entityGroups = mappings.Where(p => p.TargetField != null).GroupBy(p => p.TargetField.Entity.Key).Select(g => g).ToList();

			var eventArgs = new BeforeFieldMappingEventArgs();

			// Plug-ins decide here, through FireFieldMappingEvent, whether the per-value event is
			// raised at all.
			EventProxy.FireOnBeforeFieldMapping(eventArgs);


			// One args object is reused for every value, and its row, source, field and value are
			// overwritten on each pass.
			var onFieldMappingEventArgs = new FieldMappingEventArgs(TargetExtendedDataEntities, default(ExtendedDataEntity), null, null, null);

			// Base-data mappings queue their org-separated ids on _batchRequest, and decimal
			// mappings queue scale work on _batchSetDecimalScale. Both queues are only executed
			// after the loop below.
			_batchRequest = new BatchOrgSeprFieldSetValue();
            _batchSetDecimalScale = new BatchDecimalFieldSetValue();
			_batchRequest.BusinessInfo = TargetBusinessInfo;
			_batchSetDecimalScale.BusinessInfo = TargetBusinessInfo;
			// Must run before the loop because it fills FieldProperty, PkFieldProperty and
			// GetSourceValueFunc on each mapping. It throws when a group's entity has no row
			// collection in the target set.
			PrepareMappinRule(entityGroups);
			
			foreach (var mappingGroup in entityGroups)
			{
				var extEntities = TargetExtendedDataEntities.FindByEntityKey(mappingGroup.Key);

				foreach (var rule in mappingGroup)
				{
					// The same mapping object serves every row of this rule, and its row-specific
					// properties are overwritten in MappingValue.
					var mapping = rule.MappingField;

                    var getValuefuc = mapping.GetSourceValueFunc;

					foreach (var extEntity in extEntities)
					{
						var dataObjs = extEntity[ConvertHelper.ConvSourceExtKey] as List<DynamicObject>;

                        var mapValue = getValuefuc(mapping, mapping.FieldProperty,dataObjs);
                        // With GetBDOrgValue, FieldProperty was resolved with the org flag set and
                        // SourceOrgFieldProperty without it, so the two reads can differ.
                        // Otherwise the org id is the mapped value itself.
                        var sourceOrgBDId = mapping.SourceOrgFieldProperty == null ? mapValue : getValuefuc(mapping, mapping.SourceOrgFieldProperty, dataObjs);

						if (eventArgs.FireFieldMappingEvent)
						{
							onFieldMappingEventArgs.ExtendedDataEntity = extEntity;
                            onFieldMappingEventArgs.ConvertSource = dataObjs;
							onFieldMappingEventArgs.TargetField = rule.TargetField;
							onFieldMappingEventArgs.MapValue = mapValue;
							EventProxy.FireOnFieldMapping(onFieldMappingEventArgs);

							// A cancel stops this rule for the remaining rows of the entity. The
							// flag is cleared so that the next rule starts uncancelled.
							if (onFieldMappingEventArgs.Cancel)
							{
								onFieldMappingEventArgs.Cancel = false;
								break;
							}

							mapValue = onFieldMappingEventArgs.MapValue;
						}

						// Null and DBNull values are ignored inside MappingValue, except for
						// multi-language text fields.
						MappingValue(extEntity, mapping, rule.TargetField, mapValue, sourceOrgBDId, rule.Mapping.SourceFieldKey);
					}
				}
			}

			// Resolves all queued base-data ids in one batch, after every row has been visited.
			_batchRequest.SetRefIdValue(Context);

			LoadReferenceObject();

			_batchSetDecimalScale.TargetExtendedDataEntities = TargetExtendedDataEntities;
			_batchSetDecimalScale.SetDecimalScale();
			if (_batchMultiLangSetValue != null)
			{
				_batchMultiLangSetValue.BatchSetValue();
			}

			// Plug-ins may replace the entity set, so the set is read back from the args.
			var argsAfter = new AfterFieldMappingEventArgs(TargetExtendedDataEntities, TargetBusinessInfo);
			EventProxy.FireOnAfterFieldMapping(argsAfter);
			TargetExtendedDataEntities = argsAfter.TargetExtendDataEntitySet;

			// Runs last because it reports entries that MappingValue collected during the loop.
			AnalyzeTakeFail2();
		}

		/// <summary>
		/// For each entity group it checks that the target has rows for the entity and takes the
		/// type of the first source row of the first target row. That type is then used to resolve
		/// source properties for every rule in the group. A null row collection raises
		/// KDBusinessException, with a separate message when the entity no longer exists in the
		/// target metadata.
		/// </summary>
		private void PrepareMappinRule(List<IGrouping<string, MappingRule>> entityGroups)
		{
			foreach (var entityMappings in entityGroups)
			{
				var extEntities = TargetExtendedDataEntities.FindByEntityKey(entityMappings.Key);
				if (extEntities == null)
				{
					StringBuilder errorMsg = new StringBuilder();
					List<string> lstFields = new List<string>();

					foreach (MappingRule rule in entityMappings)
					{
						lstFields.Add(rule.TargetField.Key);
					}

					var tarEntity = TargetBusinessInfo.GetEntity(entityMappings.Key);
					if (tarEntity == null)
					{
						errorMsg.AppendFormat(ResManager.LoadKDString("字段({0})的实体（{1}）已被删除，不允许携带，请修改转换规则！",
							"002002030029036", SubSystemType.BOS), string.Join(",", lstFields), entityMappings.Key);
						throw new KDBusinessException("FieldMappingAction-PrepareMappinRule",errorMsg.ToString());
					}

					errorMsg.AppendFormat(ResManager.LoadKDString("字段({0})的实体（{1}），非关联主实体，不允许携带，请修改转换规则！",
							"002002030029037", SubSystemType.BOS), string.Join(",", lstFields), entityMappings.Key);

					throw new KDBusinessException("FieldMappingAction-PrepareMappinRule", errorMsg.ToString());
				}

				// All source rows of the group are read through properties resolved against this
				// one type.
				DynamicObjectType dt = null;

				if (extEntities.Length > 0)
				{
					var dataObjs = extEntities[0][ConvertHelper.ConvSourceExtKey] as List<DynamicObject>;

					if (dataObjs != null && dataObjs.Count > 0)
					{
						dt = dataObjs[0].DynamicObjectType;
					}
				}

				// When the group has no target rows or its first row has no source rows, none of
				// the group's mappings is prepared.
				if (dt == null)
				{
					continue;
				}

				foreach (var item in entityMappings)
				{
					var mapping = item.MappingField;

					// Set first, since every later step reads the value-convert mode, source key
					// or formula from FieldMap.
					mapping.FieldMap = item.Mapping;

					if(mapping.FieldMap.ValueConvertMode != ValueConvertMode.Custom && 
						mapping.FieldMap.ValueConvertMode != ValueConvertMode.Formula)
					{
						// Modes other than Custom and Formula read a single source field, so its
						// property is resolved directly from the source key.
						mapping.FieldProperty = ConvertHelper.GetFieldProperty(this.Context, dt, mapping.FieldMap.SourceFieldKey, SourceBusinessInfo, DicFieldAlias, item.GetBDOrgValue);

						if (item.GetBDOrgValue == true)
						{
							mapping.SourceOrgFieldProperty = ConvertHelper.GetFieldProperty(this.Context, dt, mapping.FieldMap.SourceFieldKey, SourceBusinessInfo, DicFieldAlias, false);
						}

						// Primary key of the source row that holds the field. Aggregate modes use
						// it to count each source row once when the same row appears several
						// times.
						mapping.PkFieldProperty = ConvertHelper.GetPKFieldName(dt, mapping.FieldMap.SourceFieldKey, SourceBusinessInfo);

						// The as-cast yields null for mappings that are not base-data mappings,
						// and BuildBaseDataProperty then returns at once.
						BuildBaseDataProperty(mapping as Kingdee.BOS.App.Core.Convertible.MappingHelper.MappingBaseDataField, dt);
					}
					else
					{
						// Custom and Formula evaluate the formula text through FormulaMode. Their
						// row key comes from the deepest entity named in the formula.
						var formulaMode = new FormulaMode();

						formulaMode.Context = Context;
						formulaMode.Formula = mapping.FieldMap.Formula;
						formulaMode.DicFieldAlias = DicFieldAlias;
						formulaMode.BusinessInfo = SourceBusinessInfo;

						mapping.FormulaMode = formulaMode;

						mapping.PkFieldProperty = GetDetailEntityPKProperty(dt, mapping.FieldMap.Formula);
					}

					// Each delegate receives the mapping, the property to read and the current
					// target row's source rows. Do calls it a second time with the org property
					// when one exists.
					switch (mapping.FieldMap.ValueConvertMode)
					{
						// Unlisted modes yield null, which MappingValue skips except for
						// multi-language text fields.
						default:
							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
								return null;
							};
							break;

						// Evaluates the formula once over all source rows of the target row,
						// without de-duplication.
						case ValueConvertMode.Custom:
							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
                                var fm = mVal.FormulaMode;
                                fm.DataObjects = dataObjs;
                                return fm.SoureValue();
							};
							break;
						// Reads the property from the first source row only, so the list must hold
						// at least one row.
						case ValueConvertMode.None:

							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
								return dp?.GetValueFast(dataObjs[0]);
							};

							break;
						// Adds one value per distinct source key. For example, rows (key 1, 10),
						// (key 1, 10) and (key 2, 5) give 15. A null value converts to 0.
						case ValueConvertMode.SumWithNoDuplicate:
							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
								if (dp == null)
								{
									return null;
								}

								var rowSums = new Dictionary<string, decimal>();
								string primaryKey;

								foreach (var data in dataObjs)
								{
									primaryKey = Convert.ToString(mVal.PkFieldProperty.GetValueFast(data));
									if (!rowSums.ContainsKey(primaryKey))
									{
										rowSums[primaryKey] = Convert.ToDecimal(dp.GetValueFast(data));
									}
								}
								return rowSums.Values.Sum();
							};
							break;
						// Counts distinct source keys and ignores the property. For example, keys
						// 1, 1 and 2 give 2.
						case ValueConvertMode.DistinctCount:

							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
								return dataObjs.Select(t =>
								{
									return mVal.PkFieldProperty.GetValueFast(t);
								}).Distinct().Count();
							};

							break;
						case ValueConvertMode.Max:

							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
								if(dp == null)
								{
									return null;
								}

								// Date properties are compared as dates. Only values actually
								// holding the requested type are kept, and an empty result maps to
								// null.
								if (dp.PropertyType.IsAssignableFrom(typeof(DateTime)))
								{
									var dateVals = GetDateTimeValues<DateTime>(dataObjs, dp);

									if (dateVals == null || dateVals.Count < 1)
									{
										return null;
									}

									return dateVals.Max();
								}
								else if (dp.PropertyType.IsAssignableFrom(typeof(DateTime?)))
								{
									var dateVals = GetDateTimeValues<DateTime?>(dataObjs, dp);

									if (dateVals == null || dateVals.Count < 1)
									{
										return null;
									}

									return dateVals.Max();
								}

								// Other property types are compared as decimals, with null values
								// becoming 0.
								return dataObjs.Cast<DynamicObject>()
								.Select(obj => Convert.ToDecimal(dp.GetValueFast(obj))).Max();
							};

							break;
						// Mirrors Max, choosing the smallest date or decimal instead.
						case ValueConvertMode.Min:

							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
								if (dp == null)
								{
									return null;
								}

								if (dp.PropertyType.IsAssignableFrom(typeof(DateTime)))
								{
									var dateVals = GetDateTimeValues<DateTime>(dataObjs, dp);

									if (dateVals == null || dateVals.Count < 1)
									{
										return null;
									}

									return dateVals.Min();
								}
								else if (dp.PropertyType.IsAssignableFrom(typeof(DateTime?)))
								{
									var dateVals = GetDateTimeValues<DateTime?>(dataObjs, dp);

									if (dateVals == null || dateVals.Count < 1)
									{
										return null;
									}

									return dateVals.Min();
								}

								return dataObjs.Cast<DynamicObject>()
								.Select(obj => Convert.ToDecimal(dp.GetValueFast(obj))).Min();
							};

							break;
						// Same rule as SumWithNoDuplicate: one value per distinct source key is
						// added.
						case ValueConvertMode.Sum:
							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
								if (dp == null)
								{
									return null;
								}
								var rowSums = new Dictionary<string, decimal>();
								string primaryKey;

								foreach (var data in dataObjs)
								{
									primaryKey = Convert.ToString(mVal.PkFieldProperty.GetValueFast(data));
									if (!rowSums.ContainsKey(primaryKey))
									{
										rowSums[primaryKey] = Convert.ToDecimal(dp.GetValueFast(data));
									}
								}
								return rowSums.Values.Sum();
							};
							break;
						// Evaluates the formula on each distinct source row alone and adds the
						// results. For example, with qty*price over (key 1: 2, 3), a repeat of key
						// 1, and (key 2: 1, 4), the sum is 6 + 4 = 10.
						case ValueConvertMode.Formula:
							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
								var formulaMode = mVal.FormulaMode;
								if (formulaMode == null)
								{
									return null;
								}

								var rowSums = new Dictionary<string, decimal>();
								string primaryKey;

								foreach (var data in dataObjs)
								{
									primaryKey = Convert.ToString(mVal.PkFieldProperty.GetValueFast(data));
									if (!rowSums.ContainsKey(primaryKey))
									{
										// The shared FormulaMode is pointed at a single row before
										// each evaluation, so it ends holding the last row
										// evaluated.
										formulaMode.DataObjects = new List<DynamicObject>() { data };
										rowSums[primaryKey] = Convert.ToDecimal(formulaMode.SoureValue());
									}
								}
								return rowSums.Values.Sum();
							};
							break;
						// Joins the distinct source values with commas.
						case ValueConvertMode.Concat:

							mapping.GetSourceValueFunc = (mVal, dp, dataObjs) =>
							{
								if (dp == null)
								{
									return null;
								}

								if (dataObjs == null)
								{
									return null;
								}

								if (mVal == null)
								{
									return null;
								}

								var dicLines = new Dictionary<string, string>();

								string lineKey;

								//过滤重复行数据
								foreach (var line in dataObjs)
								{
									// Without a key property the field's own value is the key, so
									// equal values merge. For example, "A", "A" and "B" give
									// "A,B". With keys 1, 2 and 3 holding those values, the result
									// keeps both "A" entries.
									lineKey = mVal.PkFieldProperty == null ? Convert.ToString(mVal.FieldProperty.GetValueFast(line)) : Convert.ToString(mVal.PkFieldProperty.GetValueFast(line));
									if (!dicLines.ContainsKey(lineKey))
									{
										dicLines[lineKey] = Convert.ToString(dp.GetValueFast(line));
									}
								}

								return string.Join(",", dicLines.Values);
							};
							break;
					}
				}
			}
		}

		/// <summary>
		/// Collects every value of the property that is exactly of type T, skipping null rows, null
		/// values and values of other types. It never returns null, and returns an empty list when
		/// the rows or the property are null.
		/// </summary>
		private static IList<T> GetDateTimeValues<T>(List<DynamicObject> dataObjs, DynamicProperty dp)
		{
			var lstVals = new List<T>();

			if (dataObjs == null || dp == null)
			{
				return lstVals;
			}

			object dVal;
			T disVal;

			foreach (var dataObj in dataObjs)
			{
				if (dataObj == null)
				{
					continue;
				}

				dVal = dp.GetValueFast(dataObj);

				if (dVal == null || !(dVal is T))
				{
					continue;
				}

				disVal = (T)dVal;
				lstVals.Add(disVal);
			}

			return lstVals;
		}

		/// <summary>
		/// Turns each usable field map into a rule, then links each item-class mapping to the
		/// mapping of the item-class type field that controls it.
		/// </summary>
		private List<MappingRule> BuildMappingRules()
		{
			List<MappingRule> mappings = new List<MappingRule>();

			List<MappingRule> lstMapItemClass = new List<MappingRule>();
			List<MappingRule> lstMapItemType = new List<MappingRule>();

			foreach (FieldMapElement item in Configuration.FieldMaps)
			{
				if ((item.ValueConvertMode == ValueConvertMode.Formula || item.ValueConvertMode == ValueConvertMode.Custom) && string.IsNullOrWhiteSpace(item.Formula))
				{
					continue;
				}

				if (item.ValueConvertMode != ValueConvertMode.Formula && item.ValueConvertMode != ValueConvertMode.Custom && string.IsNullOrWhiteSpace(item.SourceFieldKey))
				{
					continue;
				}

				Field targetField = TargetBusinessInfo.GetField(item.TargetFieldKey);

                if (targetField != null && targetField.IsConvertToteControl())
				{
					// For an item-class source field this flag is replaced by the org-separation
					// check on the target lookup object's strategy type, when that object exists.
					bool getBDOrgValue = ConvertHelper.NeedGetBDOrgValue(this.Context, SourceBusinessInfo, TargetBusinessInfo, Configuration, item);

					if (getBDOrgValue == true)
					{
						Field sourceField = SourceBusinessInfo.GetField(item.SourceFieldKey);
						if (sourceField != null && sourceField is ItemClassField)
						{
							var tarBaseDataField = targetField as BaseDataField;

							if (tarBaseDataField != null && tarBaseDataField.LookUpObject != null)
							{
								getBDOrgValue = BaseDataField.CheckOrgSeprStrategyType(tarBaseDataField.LookUpObject.StrategyType);
							}
						}
					}

					MappingRule rule = new MappingRule()
					{
						Mapping = item,
						TargetField = targetField,
						GetBDOrgValue = getBDOrgValue
					};

					mappings.Add(rule);

					// Collected first and linked after the loop, so a type field mapped later in
					// the list can still be found.
					if (rule.MappingField is MappingItemClassField)
					{
						lstMapItemClass.Add(rule);
					}
					else if (targetField is ItemClassTypeField)
					{
						lstMapItemType.Add(rule);
					}
				}
			}

			foreach (var itemClass in lstMapItemClass)
			{
				var controlKey = itemClass.TargetField.ControlFieldKey;

				// MappingRule is a struct, so no match returns a default rule whose MappingField
				// is null. The check below catches that case.
				var itemClassType = lstMapItemType.FirstOrDefault(t => { return t.TargetField.Key.EqualsIgnoreCase(controlKey); });

				if (itemClassType.MappingField != null)
				{
					(itemClass.MappingField as MappingItemClassField).ItemClassTypeMapping = itemClassType.MappingField;
				}
			}

			return mappings;
		}

		/// <summary>
		/// Assigning TargetField also creates MappingField through MappingFieldFactory. The private
		/// setter keeps the two in step.
		/// </summary>
		private struct MappingRule
		{
			private Field _targetField;

			public FieldMapElement Mapping { get; set; }

			public Field TargetField
			{
				get
				{
					return _targetField;
				}
				set
				{
					_targetField = value;

					MappingField = MappingFieldFactory.GetMappingClass(_targetField);
				}
			}

			public IMappingField MappingField { get; private set; }

			public bool GetBDOrgValue { get; set; }
		}

        /// <summary>
        /// Only acts when approved-only or used-only carry is set and the first dot-separated part
        /// of the source key is a source base-data field. For "FMaterialId.FNumber" that part is
        /// "FMaterialId". It then resolves the property of that field's document status and of its
        /// "FForbidStatus" sub-field.
        /// </summary>
        private void BuildBaseDataProperty(MappingBaseDataField bdMapping, DynamicObjectType dt)
        {

            if (bdMapping == null)
            {
                return;
            }

            if (!bdMapping.FieldMap.OnlyTakeApprovedData && !bdMapping.FieldMap.OnlyTakeUsedData)
            {
                return;
            }

            var mapsourceFieldKey = bdMapping.FieldMap.SourceFieldKey;

            if (bdMapping.FieldMap.ValueConvertMode == ValueConvertMode.Formula || bdMapping.FieldMap.ValueConvertMode == ValueConvertMode.Custom)
            {
                // Formula and Custom maps keep their field reference in the formula text, not the
                // source key.
                mapsourceFieldKey = bdMapping.FieldMap.Formula;
            }


            var srcKeyBits = mapsourceFieldKey.Split('.');
            var srcBdFieldKey = srcKeyBits[0];

            var sourceBaseDataField = SourceBusinessInfo.GetField(srcBdFieldKey) as BaseDataField;

            if (sourceBaseDataField == null)
            {
                return;
            }


            if (bdMapping.FieldMap.OnlyTakeApprovedData)
            {
                var documentStatusFieldKey = SourceBusinessInfo.GetForm().DocumentStatusFieldKey;

                var fieldKey = string.Format("{0}.{1}", sourceBaseDataField.Key, documentStatusFieldKey);

                bdMapping.DocumentProperty = ConvertHelper.GetFieldProperty(this.Context, dt, fieldKey, SourceBusinessInfo, DicFieldAlias, true);

            }

            if (bdMapping.FieldMap.OnlyTakeUsedData)
            {
                var fieldKey = string.Format("{0}.{1}", sourceBaseDataField.Key, "FForbidStatus");

                bdMapping.ForbidProperty = ConvertHelper.GetFieldProperty(this.Context, dt, fieldKey, SourceBusinessInfo, DicFieldAlias, true);
            }
        }

		/// <summary>
		/// Loads referenced objects for the data entities of the rows of the first target entity,
		/// through a cached loader on a new OLE DB driver.
		/// </summary>
		private void LoadReferenceObject()
		{
			var driver = new OLEDbDriver(Context);
			var dataObjs = TargetExtendedDataEntities.FindByEntityKey(TargetBusinessInfo.GetEntity(0).Key).Select(t => t.DataEntity).ToArray();
			var mgr = new CachedLoadReferenceObjectManager(Context, TargetBusinessInfo.GetDynamicObjectType(), driver, false);
			mgr.Load(dataObjs);
		}

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, the body runs for any non-null, non-DBNull
		/// value, and for every multi-language text mapping whatever its value. It sets the
		/// row-specific inputs that each mapping type needs, then calls the mapping itself.
		/// </summary>
		private void MappingValue(ExtendedDataEntity extEntity, IMappingField mapping, Field targetField, object mapValue, object sourceOrgBDId, string sourceFieldKey)
		{
			if (mapValue != null && mapValue != System.DBNull.Value || mapping is MappingMultiLangTextField)
			{
				mapping.TargetField = targetField;

				mapping.MapValue = mapValue;

				mapping.DataEntity = extEntity.DataEntity;


				if (mapping is MappingDecimalField)
				{
					(mapping as MappingDecimalField).BatchRequest = _batchSetDecimalScale;
					(mapping as MappingDecimalField).ExtEntity = extEntity;
				} else if( mapping is IMappingBaseDataField ) {
					var baseDataMap = mapping as IMappingBaseDataField;
					baseDataMap.Context = this.Context;
					baseDataMap.batchRequest = _batchRequest;

					baseDataMap.SourceBusinessInfo = SourceBusinessInfo;
					baseDataMap.TargetBusinessInfo = TargetBusinessInfo;

                    baseDataMap.SourceDataEntities = extEntity[ConvertHelper.ConvSourceExtKey];
                    baseDataMap.SourceOrgBDId = sourceOrgBDId;

					baseDataMap.DicFieldAlias = DicFieldAlias;
				}
				else if (mapping is MappingLargeTextField)
				{
					var largeTextMapping = mapping as MappingLargeTextField;
					largeTextMapping.SourceDataEntities = extEntity[ConvertHelper.ConvSourceExtKey];
				}
				else if (mapping is MappingLargeRichTextField)
				{
					var mapLrTextField = mapping as MappingLargeRichTextField;
					mapLrTextField.SourceDataEntities = extEntity[ConvertHelper.ConvSourceExtKey];
				}
				else if (mapping is MappingMultiLangTextField)
				{
					// The multi-language batch and the system parameter are set up on the first
					// multi-language mapping only, and this object keeps them for later runs.
					if (_isFirst)
					{
						_isFirst = false;
						_batchMultiLangSetValue = new BatchMultiLangSetValue(Context, SourceBusinessInfo);
						_isEabledTakeMultiLang = IsEnableMultiTak();
					}

					if (!_isEabledTakeMultiLang)  //没启用多语言携带并且由于启用多语言而为空(多语言文本数据没有关联多语言文本字段值时此时也没启用多语言携带也需要转换此字段)
					{
						if (mapValue == null || mapValue == System.DBNull.Value)
						{
							return;
						}
						//启用了并并且为空的和不为空的都要继续按下面继续执行
					}

					var multiTextMapping = mapping as MappingMultiLangTextField;
					multiTextMapping.BatchMultiField = _batchMultiLangSetValue;
					multiTextMapping.SourceDataEntities = extEntity[ConvertHelper.ConvSourceExtKey] as List<DynamicObject>;

					// SourceMutilField is assigned only when the source key resolves to a
					// multi-language text field.
					var multiLangTextField = SourceBusinessInfo.GetField(sourceFieldKey);
					if (multiLangTextField != null && multiLangTextField is MultiLangTextField)
					{
						multiTextMapping.SourceMutilField = multiLangTextField as MultiLangTextField;
					}

					multiTextMapping.IsEabledTakeMultiLang = _isEabledTakeMultiLang;
				}
				else if (mapping is MappingAttachmentField)
				{
					(mapping as MappingAttachmentField).Context = this.Context;
				}

				try
				{
					mapping.MappingValue();

					// Checked after a successful mapping, using the value from before the mapping
					// ran.
					AnalyzeTakeFail(extEntity, targetField, mapValue, sourceOrgBDId);
				}
				catch (Exception ee)
				{
					// Type mismatches are rethrown as KDException naming the value and the target
					// field. All other exceptions propagate unchanged.
					if (ee is FormatException || ee is InvalidCastException)
					{
						string errMsg = string.Format(ResManager.LoadKDString("源单值{0}与目标字段(名称:{1},key:{2})的类型不匹配，无法转换，请检查转换规则字段映射的配置。", "002002030032754", SubSystemType.BOS),
							 mapValue, targetField.Name, targetField.Key);

						throw new KDException("FormatExceptionOnMappingValue", errMsg);
					}
					else
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Records a failed material carry only when the rule enables carry-fail tips and the
		/// target is a base-data field looking up BD_MATERIAL. The mapped value must also be "0" or
		/// blank while the source id converts to a nonzero Int64, for example mapped 0 with source
		/// 100023. The source material number is then read through the alias of "&lt;target
		/// key&gt;.FNumber" from the first source row.
		/// </summary>
		private void AnalyzeTakeFail(ExtendedDataEntity extEntity, Field field, object mapValue, object sourceValue)
		{
			if (!Configuration.Rule.EnabledTakeFailTip)
			{
				return;
			}
			if (!(field is BaseDataField))
			{
				return;
			}

			var bdtarget = field as BaseDataField;
		
			if (bdtarget.LookUpObject == null || !StringUtils.EqualsIgnoreCase(bdtarget.LookUpObject.FormId, "BD_MATERIAL"))
			{
				return;
			}
			//只有源单有值携带的值为0是才认为是携带失败
			var toVal = ObjectUtils.Object2String(mapValue);
			if (toVal == "0" || string.IsNullOrWhiteSpace(toVal))
			{
				var fromVal = ObjectUtils.Object2Int64(sourceValue, 0);
				if (fromVal != 0)
				{
					//使用组织
					var targetOrg = TargetBusinessInfo.GetField(bdtarget.OrgFieldKey) as OrgField;
					var dataobj = extEntity.DataEntity;
					// Climbs to the root object of the target row before choosing where the
					// use-org value is read.
					while (dataobj.Parent is DynamicObject)
					{
						dataobj = dataobj.Parent as DynamicObject;
					}
					if (targetOrg != null && !(targetOrg.Entity is SubEntryEntity))
					{
						// When the org field lives on a sub-head or entry entity, the first row of
						// that collection is taken as the holder of the org.
						if (targetOrg.Entity is SubHeadEntity || targetOrg.Entity is EntryEntity)
						{
							dataobj = (targetOrg.Entity.DynamicProperty.GetValue(dataobj)
								as DynamicObjectCollection
								).First();
						}
					}

					var srcFmKey = string.Format("{0}.{1}", bdtarget.Key, "FNumber");
					if (DicFieldAlias.ContainsKey(srcFmKey))
					{
						var sourceObj = (extEntity[ConvertHelper.ConvSourceExtKey] as List<DynamicObject>).First();
						var fmvalField = DicFieldAlias[srcFmKey];
						var fmval = ObjectUtils.Object2String(sourceObj[fmvalField]);
						var klm = new FieldNoTakeInfo(bdtarget, fmval, targetOrg, dataobj);
						_lstNoTake.Add(klm);
					}
				}
			}
		}

		/// <summary>
		/// Filled by AnalyzeTakeFail for every row and never cleared, so entries from earlier runs
		/// of this instance remain.
		/// </summary>
		List<FieldNoTakeInfo> _lstNoTake = new List<FieldNoTakeInfo>();
		/// <summary>
		/// Fills each entry's org name from the org object, groups the entries by that name and
		/// builds one numbered line per group. The message is added as an assignment failure.
		/// Whenever ConvertTakeData is set, even with no failures, the carry info is written onto
		/// the first "FBillHead" row.
		/// </summary>
		private void AnalyzeTakeFail2()
		{
			if (_lstNoTake.Count > 0)
			{
				foreach (var take in _lstNoTake)
				{
					if (take.DynamicObj != null && take.UseOrg != null)
					{
						var org = take.UseOrg.DynamicProperty.GetValue(take.DynamicObj) as DynamicObject;
						if (org != null)
						{
							take.OrgName = ObjectUtils.Object2String(org[take.UseOrg.NameProperty.PropertyName]);
						}
					}
				}
				var group = _lstNoTake.GroupBy(x => x.OrgName);
				{		
                    StringBuilder message = new StringBuilder();
                    message.AppendLine("下游单据存在在组织下物料未分配的情况");

                    int idx = 1;
                    foreach (var g in group) {
                        // orgName is the org field's own name, and g.Key is the name of the
                        // organization itself.
                        var orgName = Convert.ToString(g.First().UseOrg?.Name);
                        var fNumber = string.Join(",", g.Select(x => x.TakeFieldNumber).ToArray());
                        var msg = string.Format("{0}. {1}在[{2}]下存在物料未分配：{3}", idx, orgName, g.Key,fNumber);

                        message.AppendLine(msg);
                        idx++;
                    }

                    this.ConvertTakeData = ConvertTakeHelper.AddTakeFail(this.ConvertTakeData, TakeFailType.AssignmentFail, message.ToString());
				}
			}

			if (this.ConvertTakeData != null)
			{
				var target = TargetExtendedDataEntities.FindByEntityKey("FBillHead").First();
				ConvertTakeHelper.SetConvertInfo(this.ConvertTakeData, target.DataEntity);
			}
		}

        /// <summary>
        /// Scans the formula variables and keeps the deepest source entity they reference, ranked
        /// by GetEntityLevel. It falls back to the first source entry when no variable resolves. A
        /// head entity uses its EntryPkFieldName as the property name, and other entities use
        /// "&lt;entity key&gt;_&lt;EntryPkFieldName&gt;", for example "FEntity_FEntryID".
        /// </summary>
        private DynamicProperty GetDetailEntityPKProperty(DynamicObjectType dt, string formula)
        {
            DynamicProperty property = null;
            Entity level = null;
            string expression = formula;
            string[] exprVariables = CalcExprParser.GetExprVariables(expression);
            if ((exprVariables != null) && (exprVariables.Length > 0))
            {
                foreach (string variables in exprVariables)
                {
                    string sourceFieldKey;
                    if (!string.IsNullOrWhiteSpace(variables))
                    {
                        sourceFieldKey = StringUtils.GetString(variables, 1, ".");
                        Field sfield = SourceBusinessInfo.GetField(sourceFieldKey);
                        if ((sfield != null) && (this.GetEntityLevel(sfield.Entity) > this.GetEntityLevel(level)))
                        {
                            level = sfield.Entity;
                        }
                    }
                }
            }
            if (level == null)
            {
                level = SourceBusinessInfo.Entrys[0];
            }
            if (level is HeadEntity)
            {
                dt.Properties.TryGetValue(level.EntryPkFieldName, out property);
                return property;
            }
            dt.Properties.TryGetValue((level.Key + "_") + level.EntryPkFieldName, out property);
            return property;
        }

        /// <summary>
        /// Ranks sub-entry 3, entry 2, head 1 and null or other 0, so a deeper entity wins in
        /// GetDetailEntityPKProperty.
        /// </summary>
        private int GetEntityLevel(Entity entity)
        {
            if (entity == null)
            {
                return 0;
            }
            if (entity is SubEntryEntity)
            {
                return 3;
            }
            if (entity is EntryEntity)
            {
                return 2;
            }
            if (entity is HeadEntity)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Shared state for MappingValue: the first-use flag, the three batch queues and the cached
        /// multi-language parameter.
        /// </summary>
        bool _isFirst = true;
		private BatchOrgSeprFieldSetValue _batchRequest;
		private BatchDecimalFieldSetValue _batchSetDecimalScale;
		private BatchMultiLangSetValue _batchMultiLangSetValue;
		private bool _isEabledTakeMultiLang;

		/// <summary>
		/// 是否启用多语言携带
		/// </summary>
		/// <returns></returns>
		private bool IsEnableMultiTak() {
			// Reads FEnableMultiLangTake from BF_SystemParameter. A missing parameter means false.
			SystemParameterService service = new SystemParameterService();

			var para = service.GetParamter(this.Context, 0, 0, "BF_SystemParameter", "FEnableMultiLangTake", 0);

			if (para == null) return false;
			return Convert.ToBoolean(para);

		}

	}
}
