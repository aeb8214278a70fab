/*
 * Compares a tenant's form metadata with its base metadata, element by element, and produces a
 * list of property-level differences as ElementChangeModel entries. Business elements, and the
 * appearances of the first layout, are gathered into dictionaries keyed by element Key. The base
 * side is narrowed to the same keys, and GetChangeList walks each shared key. For each public
 * property it finds a DefaultMetaDataChangeType through the DomainModel and dispatches on the
 * SimpleProperty, CollectionProperty or ComplexProperty attribute. AnalysisConflictList lines up
 * later change sets against the first by property key, and SaveAnalysisReport writes all entries
 * as rows of one BOS_MetaConflictOrm object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using System.Reflection;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Objects.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.MetaChange
{
	internal class MetaDataChangeAnalysis
	{
		/// <summary>
		/// Set only by the constructor. The appearance paths and the Element overload of
		/// GetComplexChangeList use it to look up change types, while GetElementChangeList uses its
		/// own domainModel parameter instead.
		/// </summary>
		Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModel domainModel;

		/// <summary>
		/// Names of simple element properties that are never compared. The lookup uses
		/// StringComparer.OrdinalIgnoreCase, so "Id" and "ID" are both skipped.
		/// </summary>
		private static HashSet<string> IgnoresElementProperties = new HashSet<string>() { "Id" };

		/// <summary>
		/// Names of simple appearance properties that are never compared, matched
		/// case-insensitively like IgnoresElementProperties.
		/// </summary>
		private static HashSet<string> IgnoreAppearanceProperties = new HashSet<string>() { "ZOrderIndex" };

		public MetaDataChangeAnalysis(DomainModel model)
		{
			this.domainModel = model;
		}


		/// <summary>
		/// 获取元数据单据结构元素
		/// </summary>
		/// <param name="formMetadata"></param>
		/// <param name="includeInherit">true 包含全部元素， false 仅包含继承元素</param>
		/// <returns></returns>
		public Dictionary<string, Kingdee.BOS.Core.Metadata.Element> GetMetaElements(FormMetadata formMetadata, bool includeInherit)
		{
			// An element is kept when it is itself inherited or when includeInherit is true, so
			// passing true returns every element. If two elements share a Key, the indexer
			// assignment keeps the later one and throws nothing.
			List<Element> baseElements = formMetadata.BusinessInfo.Elements;
			Dictionary<string, Kingdee.BOS.Core.Metadata.Element> metaElements = new Dictionary<string, Kingdee.BOS.Core.Metadata.Element>();
			foreach (Element element in baseElements)
			{
				bool isInherit = element.IsInheritElement;
				if (isInherit || includeInherit)
				{
					metaElements[element.Key] = element;
				}
			}
			return metaElements;
		}

		public Dictionary<string, Kingdee.BOS.Core.Metadata.Element> GetBaseMetaElements(FormMetadata baseMetadata, Dictionary<string, Kingdee.BOS.Core.Metadata.Element> metaElements)
		{
			// Keeps only base elements whose Key is already in metaElements, using the
			// dictionary's own key matching. Keys with no base counterpart are simply absent from
			// the result, which GetChangeList then skips.
			List<Element> baseElements = baseMetadata.BusinessInfo.Elements;
			Dictionary<string, Kingdee.BOS.Core.Metadata.Element> matchedBaseElements = new Dictionary<string, Kingdee.BOS.Core.Metadata.Element>();
			foreach (Element element in baseElements)
			{
				if (metaElements.Keys.Contains(element.Key))
				{
					matchedBaseElements[element.Key] = element;
				}
			}
			return matchedBaseElements;
		}

		/// <summary>
		/// 元数据所有单据体结构以及属性分析差异
		/// </summary>
		/// <param name="curDictionary">租户元数据单据结构</param>
		/// <param name="baseDictionary">基础元数据单据结构</param>
		/// <param name="model"></param>
		/// <param name="isAllChange">是否全部字段都记录变更</param>
		/// <returns></returns>
		public List<ElementChangeModel> GetChangeList(Dictionary<string, Kingdee.BOS.Core.Metadata.Element> curDictionary, Dictionary<string, Kingdee.BOS.Core.Metadata.Element> baseDictionary, DomainModel model, bool isAllChange)
		{
			List<ElementChangeModel> changeList = new List<ElementChangeModel>();
			// Only keys present in both dictionaries are compared, so elements that exist only on
			// the tenant side produce no entries. Results are appended in curDictionary's
			// enumeration order.
			foreach (var item in curDictionary)
			{
				if (baseDictionary.Keys.Contains(item.Key))
				{
					var baseElement = baseDictionary[item.Key];
					List<ElementChangeModel> elementChangeList = GetElementChangeList(item.Value, baseElement, model, isAllChange);
					if (elementChangeList != null)
					{
						changeList.AddRange(elementChangeList);
					}
				}
			}
			return changeList;
		}

		/// <summary>
		/// 单个元素属性变更，允许反射所有属性
		/// </summary>
		/// <param name="propName"></param>
		/// <returns></returns>
		private bool IsAllowProperty(string propName)
		{
			// Returns true for every name, so the check in GetElementChangeList and
			// GetAppChangeList never filters a property.
			return true;
		}



		/// <summary>
		/// 元数据单个单据体结构以及属性分析差异
		/// </summary>
		/// <param name="curElement"></param>
		/// <param name="baseElement"></param>
		/// <param name="domainModel"></param>
		/// <param name="isAllChange">是否全部字段都记录变更</param>
		/// <returns></returns>
		private List<ElementChangeModel> GetElementChangeList(Element curElement, Element baseElement, DomainModel domainModel, bool isAllChange)
		{
			List<ElementChangeModel> list = new List<ElementChangeModel>();
			Type type = curElement.GetType();
			// Reflects over the runtime type of curElement, so public properties declared on
			// derived element classes are included as well as inherited ones.
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			ElementType elemType = domainModel.GetElementType(curElement.ElementType);
			// An element type unknown to the domain model yields an empty list, not null, so
			// GetChangeList appends nothing for that key.
			if (elemType == null)
			{
				return list;
			}
			foreach (PropertyInfo property in properties)
			{
				if (!IsAllowProperty(property.Name))
				{
					continue;
				}
				//是否同一属性
				ElementProperty elementProperty = elemType.GetProperty(property.Name);
				// When the element type has no registered property of this name, a placeholder
				// ElementProperty is built that reuses the CLR property name for its name fields.
				// This lets change entries still carry a readable name.
				if (elementProperty == null)
				{
					elementProperty = new ElementProperty(new StaticElementProperty(property.Name, 0, property.Name, property.Name, "", 0, 0, 0));
				}
				// Attributes are read with inherit set to true. A property marked with more than
				// one kind is handled by the first matching branch, in the order simple,
				// collection, complex. Properties with none of the three attributes produce
				// nothing.
				var simples = property.GetCustomAttributes(typeof(SimplePropertyAttribute), true);
				var collections = property.GetCustomAttributes(typeof(CollectionPropertyAttribute), true);
				var complexes = property.GetCustomAttributes(typeof(ComplexPropertyAttribute), true);
				if (simples.Length > 0)
				{
					object curObj = property.GetValue(curElement, null);
					// A missing base element gives a null base value, so the change type sees a
					// property that exists only on the tenant side.
					object baseObj = baseElement == null ? null : property.GetValue(baseElement, null);

					//收缩IgnoresElementProperties
					if (!IgnoresElementProperties.Contains(property.Name, StringComparer.OrdinalIgnoreCase))
					{
						//判断属性值得变化
						DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(curObj, domainModel);
						if (metaChangeType != null)
						{
							// The change type is chosen from the runtime type of the tenant value.
							// Whether the pair counts as a change, and the form of the entry, is
							// decided by that type's GetChange together with isAllChange.
							ElementChangeModel changeModel = metaChangeType.GetChange(curElement, elementProperty, curObj, baseObj, isAllChange);
							if (changeModel != null)
							{
								list.Add(changeModel);
							}
						}
					}
				}
				else if (collections.Length > 0)
				{
					IList colBase = property.GetValue(curElement, null) as IList;
					IList colCur = property.GetValue(baseElement, null) as IList;
					// The list read from curElement must be non-empty, because its first item
					// selects the change type. When the tenant list is empty, no entries are
					// produced even if the base list has items.
					if (colBase != null && colCur != null && colBase.Count != 0)
					{
						DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(colBase[0], domainModel);
						if (metaChangeType != null)
						{
							// The whole pair of lists is handed to the change type, reported under
							// the ElementProperty's PropertyName and the string form of its Name.
							List<ElementChangeModel> curChangeLst = metaChangeType.GetChangeList(curElement, elementProperty.PropertyName, elementProperty.Name.ToString(), colBase, colCur);
							if (curChangeLst != null && curChangeLst.Count > 0)
							{
								list.AddRange(curChangeLst);
							}
						}
					}
				}
				else if (complexes.Length > 0)
				{
					object curObj = property.GetValue(curElement, null);
					object baseObj = property.GetValue(baseElement, null);
					// For complex values the change type comes from the tenant value, and that
					// type's GetComplexChangeList does the entire nested comparison.
					DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(curObj, domainModel);
					if (metaChangeType != null)
					{
						List<ElementChangeModel> changeList = metaChangeType.GetComplexChangeList(curElement, elementProperty.PropertyName, elementProperty.Name.ToString(), curObj, baseObj);
						if (changeList != null)
						{
							list.AddRange(changeList);
						}
					}
				}
			}
			return list;
		}



		/// <summary>
		/// 递归获取复杂属性变更
		/// </summary>
		/// <param name="curObj"></param>
		/// <param name="baseObj"></param>
		/// <param name="elelProperty"></param>
		/// <param name="element"></param>
		/// <param name="isAllChange"></param>
		/// <returns></returns>
		private List<ElementChangeModel> GetComplexChangeList(Object curObj, Object baseObj, ElementProperty elelProperty, Element element, bool isAllChange)
		{
			// A null on either side returns null rather than an empty list. Callers check for null
			// before AddRange.
			if (curObj == null || baseObj == null)
			{
				return null;
			}
			List<ElementChangeModel> changeList = new List<ElementChangeModel>();
			Type type = curObj.GetType();
			// Properties come from curObj's runtime type and are read from baseObj with the same
			// PropertyInfo. For that read to work, baseObj must be an instance of each property's
			// declaring type.
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			foreach (PropertyInfo property in properties)
			{
				var simples = property.GetCustomAttributes(typeof(SimplePropertyAttribute), true);
				var collections = property.GetCustomAttributes(typeof(CollectionPropertyAttribute), true);
				var complexes = property.GetCustomAttributes(typeof(ComplexPropertyAttribute), true);
				if (simples.Length > 0)
				{
					object curPropValue = property.GetValue(curObj, null);
					object basePropValue = baseObj == null ? null : property.GetValue(baseObj, null);
					// The change type is looked up from the containing object curObj, not from the
					// property value. Every entry found here is reported against the outer
					// elelProperty and element.
					DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(curObj, domainModel);
					if (metaChangeType != null)
					{
						ElementChangeModel changeModel = metaChangeType.GetChange(element, elelProperty, curPropValue, basePropValue, isAllChange);
						if (changeModel != null)
						{
							changeList.Add(changeModel);
						}
					}
				}
				else if (collections.Length > 0)
				{
					IList colBase = property.GetValue(curObj, null) as IList;
					IList colCur = property.GetValue(baseObj, null) as IList;
					if (colBase != null && colCur != null)
					{
						DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(curObj, domainModel);
						if (metaChangeType != null)
						{
							List<ElementChangeModel> curChangeLst = metaChangeType.GetChangeList(element, elelProperty.PropertyName, elelProperty.Name.ToString(), colBase, colCur);
							if (curChangeLst != null && curChangeLst.Count > 0)
							{
								changeList.AddRange(curChangeLst);
							}
						}
					}
				}
				else if (complexes.Length > 0)
				{
					Object curPropValue = property.GetValue(curObj, null);
					Object basePropValue = property.GetValue(baseObj, null);
					DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(curObj, domainModel);
					if (metaChangeType != null)
					{
						List<ElementChangeModel> complexChangeList = metaChangeType.GetComplexChangeList(element, elelProperty.PropertyName, elelProperty.Name.ToString(), curPropValue, basePropValue);
						if (complexChangeList != null)
						{
							changeList.AddRange(complexChangeList);
						}
					}
				}
			}
			return changeList;
		}

		/// <summary>
		/// 分析冲突差异，客户修改基础服务修改后记录冲突
		/// </summary>
		/// <param name="allChanges"></param>
		/// <returns></returns>
		public List<Kingdee.BOS.Core.Objects.Metadata.MetaChangeModel> AnalysisConflictList(List<MetaChangeModel> allChanges)
		{
			// One result entry is added for every input model after allChanges[0]. So the output
			// count is one less than the input count once there are at least two models.
			List<MetaChangeModel> conflictList = new List<MetaChangeModel>();
			if (allChanges.Count < 2)
			{
				return conflictList;
			}
			// The first model is the reference. Each later model is compared only against it,
			// never against the other later models.
			MetaChangeModel baseChange = allChanges[0];
			Dictionary<string, ElementChangeModel> baseChangeDic = new Dictionary<string, ElementChangeModel>();
			foreach (var item in baseChange.ChangeList)
			{
				string key = item.GetProperyKey();
				// An entry whose Id equals the model's UniqueKey (ignoring case) is keyed by its
				// bare Property; other entries use GetProperyKey. If two entries end up with the
				// same key, the later one overwrites the earlier.
				if (StringUtils.EqualsIgnoreCase(item.Id, baseChange.UniqueKey))
				{
					key = item.Property;
				}
				baseChangeDic[key] = item;
			}
			for (int i = 1; i < allChanges.Count; i++)
			{
				MetaChangeModel compareChange = allChanges[i];
				Dictionary<string, ElementChangeModel> compareDic = new Dictionary<string, ElementChangeModel>();
				foreach (var item in compareChange.ChangeList)
				{
					string key = item.GetProperyKey();
					if (StringUtils.EqualsIgnoreCase(item.Id, compareChange.UniqueKey))
					{
						key = item.Property;
					}
					compareDic[key] = item;
				}
				// The result model is added before its changes are filled in. A compared model
				// with no differing keys still appears, with an empty ChangeList.
				MetaChangeModel metaChangeModel = new MetaChangeModel();
				metaChangeModel.ChangeList = new List<ElementChangeModel>();
				metaChangeModel.UniqueKey = compareChange.UniqueKey;
				metaChangeModel.MetaName = compareChange.MetaName;
				conflictList.Add(metaChangeModel);
				foreach (var key in baseChangeDic)
				{
					// Keys found only in the reference or only in the compared model are ignored.
					// For example, if key K has BaseValue "10" in the reference and Value "12" in
					// the compared model, the compared entry is recorded; if the Value is "10",
					// nothing is recorded.
					if (compareDic.ContainsKey(key.Key))
					{
						// A change is recorded when IsMetaChangeModelEqual returns false. That
						// covers two cases: exactly one value null, or both non-null and different
						// ignoring case.
						if (!IsMetaChangeModelEqual(key.Value, compareDic[key.Key]))
						{
							metaChangeModel.ChangeList.Add(compareDic[key.Key]);
						}
					}
				}
			}

			return conflictList;
		}

		/// <summary>
		/// Checks the reference side's BaseValue against the other side's Value, not Value against
		/// Value. It asks whether the compared model's current value differs from the reference
		/// model's base value.
		/// </summary>
		private bool IsMetaChangeModelEqual(ElementChangeModel baseObj, ElementChangeModel curObj)
		{
			// Both null returns true. Exactly one null returns false. Otherwise the values are
			// compared as strings, ignoring case, so "True" and "true" count as equal.
			if (baseObj.BaseValue == null && curObj.Value == null)
			{
				return true;
			}
			else if (baseObj.BaseValue == null && curObj.Value != null)
			{
				return false;
			}
			else if (baseObj.BaseValue != null && curObj.Value == null)
			{
				return false;
			}
			else
			{
				return StringUtils.EqualsIgnoreCase(baseObj.BaseValue, curObj.Value);
			}
		}

		/// <summary>
		/// 保存分析差异报告，
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="changModelList"></param>
		/// <param name="formId"></param>
		public void SaveAnalysisReport(Context ctx, List<MetaChangeModel> changModelList, string formId)
		{
			// A null or empty list returns without loading any metadata. A non-empty list whose
			// models all have empty ChangeLists still saves a header with no rows.
			if (changModelList == null || changModelList.Count == 0)
			{
				return;
			}
			SaveMetaConflictReport(ctx, changModelList, formId);
		}

		/// <summary>
		/// 保存元数据冲突报告进行分析处理
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="changModelList"></param>
		/// <param name="formId"></param>
		private void SaveMetaConflictReport(Context ctx, List<MetaChangeModel> changModelList, string formId)
		{
			string formKey = "BOS_MetaConflictOrm";
			MetaDataService metaSrv = new MetaDataService();
			// If the report form's metadata cannot be loaded as FormMetadata, the method returns
			// and nothing is saved.
			FormMetadata formMetadata = metaSrv.Load(ctx, formKey, true) as FormMetadata;
			if (formMetadata == null)
			{
				return;
			}
			// One header object holds the whole report. It is stamped with the analysed form id,
			// the server's system time and the current user.
			DynamicObject copyTemplate = new DynamicObject(formMetadata.BusinessInfo.GetDynamicObjectType());
			copyTemplate["ObjectType_Id"] = formId;
			copyTemplate["FDateTime"] = new TimeService().GetSystemDateTime(ctx);
			copyTemplate["FUserId_Id"] = ctx.UserId;

			// Rows use the type of entity "FEntity" and are appended to the header's
			// "MetaConflictEntry" collection. Entries from all models are flattened into that
			// single collection, each tagged with its model's UniqueKey.
			Entity fEntity = formMetadata.BusinessInfo.GetEntity("FEntity");
			DynamicObjectCollection rptFEntity = copyTemplate["MetaConflictEntry"] as DynamicObjectCollection;
			foreach (var item in changModelList)
			{
				foreach (var element in item.ChangeList)
				{
					DynamicObject rptRow = new DynamicObject(fEntity.DynamicObjectType);
					rptRow["UniqueId"] = item.UniqueKey;
					rptRow["ElementId"] = element.Id;
					rptRow["MetaType"] = element.Type.ToString();
					rptRow["Property"] = element.Property;

					// Value receives the entry's BaseValue and ComValue its Value, so both sides
					// of the conflict are stored on the same row.
					rptRow["Value"] = element.BaseValue;
					rptRow["ComValue"] = element.Value;
					rptFEntity.Add(rptRow);
				}
			}
			BusinessDataService dateSrvice = new BusinessDataService();
			DynamicObjectType objectType = copyTemplate.DynamicObjectType;
			SequenceReader reader = new SequenceReader(ctx);
			// Primary keys are assigned to the header from the sequence reader before the master
			// id is set. The header and its rows are then saved together in a single Save call.
			reader.AutoSetPrimaryKey(new DynamicObject[] { copyTemplate }, objectType);
			SaveService.SetMasterID(new DynamicObject[] { copyTemplate });
			dateSrvice.Save(ctx, new DynamicObject[] { copyTemplate }, null);
		}

		/// <summary>
		/// 获取租户自己修改后的元数据元素
		/// </summary>
		/// <param name="curDictionary"></param>
		/// <param name="baseDictionary"></param>
		/// <param name="model"></param>
		/// <returns></returns>
		public List<ElementChangeModel> GetConflictChangeList(Dictionary<string, Kingdee.BOS.Core.Metadata.Element> curDictionary, Dictionary<string, Kingdee.BOS.Core.Metadata.Element> baseDictionary, DomainModel model)
		{
			List<ElementChangeModel> changeList = new List<ElementChangeModel>();
			// For keys shared by both dictionaries, reports one entry when the two elements carry
			// different Ids, compared ignoring case, meaning the same Key is held by a different
			// element. Form elements are skipped. For example, key "F1" with tenant Id "a1" and
			// base Id "b2" yields one KeyDuplicate entry of type VSDifference with operation
			// Replace and no values.
			foreach (var item in curDictionary)
			{
				if (baseDictionary.Keys.Contains(item.Key))
				{
					var baseElement = baseDictionary[item.Key];
					if (baseElement is Form)
					{
						continue;
					}
					if (!StringUtils.EqualsIgnoreCase(item.Value.Id, baseElement.Id))
					{
						ElementChangeModel changeModel = new ElementChangeModel() { Key = item.Value.Key, Id = item.Value.Id, Property = string.Format("KeyDuplicate"), PropertyName = new LocaleValue("KeyDuplicate"), Type = ChangeType.VSDifference, OperateType = OperationType.Replace };
						changeList.Add(changeModel);
					}

				}
			}
			return changeList;
		}



		#region 处理AppearInfo外观元数据结构
		/// <summary>
		/// 元数据所有单据体结构以及属性分析差异
		/// </summary>
		/// <param name="curApp">租户元数据单据结构</param>
		/// <param name="baseApp">基础元数据单据结构</param>
		/// <param name="model"></param>
		/// <param name="isAllChange">是否全部字段都记录变更</param>
		/// <returns></returns>
		private List<ElementChangeModel> GetAppChangeList(Appearance curApp, Appearance baseApp, DomainModel model, bool isAllChange)
		{
			// Mirrors GetElementChangeList for appearances, with three differences. Properties
			// that the element type does not register are skipped rather than given a placeholder.
			// Change types come from the domainModel field. Complex values go to the Appearance
			// overload of GetComplexChangeList instead of straight to the change type.
			List<ElementChangeModel> changeList = new List<ElementChangeModel>();

			Type type = curApp.GetType();
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			ElementType elemType = model.GetElementType(curApp.ElementType);
			foreach (PropertyInfo property in properties)
			{
				ElementProperty element = elemType.GetProperty(property.Name);
				if (element != null && IsAllowProperty(property.Name))
				{
					var simples = property.GetCustomAttributes(typeof(SimplePropertyAttribute), true);
					var collections = property.GetCustomAttributes(typeof(CollectionPropertyAttribute), true);
					var complexes = property.GetCustomAttributes(typeof(ComplexPropertyAttribute), true);
					if (simples.Length > 0)
					{
						object curObj = property.GetValue(curApp, null);
						object baseObj = baseApp == null ? null : property.GetValue(baseApp, null);
						//收缩IgnoreAppearanceProperties
						if (!IgnoreAppearanceProperties.Contains(property.Name, StringComparer.OrdinalIgnoreCase))
						{
							//判断属性值得变化
							DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(curObj, domainModel);
							if (metaChangeType != null)
							{
								ElementChangeModel changeModel = metaChangeType.GetChange(curApp, element, curObj, baseObj, isAllChange);
								if (changeModel != null)
								{
									changeList.Add(changeModel);
								}
							}
						}
					}
					else if (collections.Length > 0)
					{
						IList colBase = property.GetValue(curApp, null) as IList;
						IList colCur = property.GetValue(baseApp, null) as IList;
						// As in the element path, the list read from curApp must be non-empty,
						// because its first item selects the change type.
						if (colBase != null && colCur != null && colBase.Count != 0)
						{
							DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(colBase[0], domainModel);
							if (metaChangeType != null)
							{
								List<ElementChangeModel> curChangeLst = metaChangeType.GetChangeList(curApp, element.PropertyName, element.Name.ToString(), colBase, colCur);
								if (curChangeLst != null && curChangeLst.Count > 0)
								{
									changeList.AddRange(curChangeLst);
								}
							}
						}
					}
					else if (complexes.Length > 0)
					{
						object curObj = property.GetValue(curApp, null);
						object baseObj = property.GetValue(baseApp, null);
						// A null on either side of a complex value gives null here, which the
						// check below turns into no entries.
						List<ElementChangeModel> complexChangeList = GetComplexChangeList(curObj, baseObj, element, curApp, isAllChange);
						if (complexChangeList != null)
						{
							changeList.AddRange(complexChangeList);
						}
					}
				}
			}
			return changeList;
		}

		/// <summary>
		/// 处理复杂Layout
		/// </summary>
		/// <param name="curObj"></param>
		/// <param name="baseObj"></param>
		/// <param name="elelProperty"></param>
		/// <param name="app"></param>
		/// <param name="isAllChange"></param>
		/// <returns></returns>
		private List<ElementChangeModel> GetComplexChangeList(Object curObj, Object baseObj, ElementProperty elelProperty, Appearance app, bool isAllChange)
		{
			// Same walk as the Element overload. The difference is that every entry found is
			// reported against the appearance app, under the outer elelProperty.
			if (curObj == null || baseObj == null)
			{
				return null;
			}
			List<ElementChangeModel> changeList = new List<ElementChangeModel>();
			Type type = curObj.GetType();
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			foreach (PropertyInfo property in properties)
			{
				var simples = property.GetCustomAttributes(typeof(SimplePropertyAttribute), true);
				var collections = property.GetCustomAttributes(typeof(CollectionPropertyAttribute), true);
				var complexes = property.GetCustomAttributes(typeof(ComplexPropertyAttribute), true);
				if (simples.Length > 0)
				{
					object curPropValue = property.GetValue(curObj, null);
					object basePropValue = baseObj == null ? null : property.GetValue(baseObj, null);
					// As in the Element overload, the change type comes from the containing
					// object, not from the individual property value.
					DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(curObj, domainModel);
					if (metaChangeType != null)
					{
						ElementChangeModel changeModel = metaChangeType.GetChange(app, elelProperty, curPropValue, basePropValue, isAllChange);
						if (changeModel != null)
						{
							changeList.Add(changeModel);
						}
					}
				}
				else if (collections.Length > 0)
				{
					IList colBase = property.GetValue(curObj, null) as IList;
					IList colCur = property.GetValue(baseObj, null) as IList;
					if (colBase != null && colCur != null)
					{
						DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(curObj, domainModel);
						if (metaChangeType != null)
						{
							List<ElementChangeModel> curChangeLst = metaChangeType.GetChangeList(app, elelProperty.PropertyName, elelProperty.Name.ToString(), colBase, colCur);
							if (curChangeLst != null && curChangeLst.Count > 0)
							{
								changeList.AddRange(curChangeLst);
							}
						}
					}
				}
				else if (complexes.Length > 0)
				{
					Object curPropValue = property.GetValue(curObj, null);
					Object basePropValue = property.GetValue(baseObj, null);
					DefaultMetaDataChangeType metaChangeType = DefaultMetaDataChangeType.GetMetaChangeType(curObj, domainModel);
					if (metaChangeType != null)
					{
						List<ElementChangeModel> typeChangeList = metaChangeType.GetComplexChangeList(app, elelProperty.PropertyName, elelProperty.Name.ToString(), curPropValue, basePropValue);
						if (typeChangeList != null)
						{
							changeList.AddRange(typeChangeList);
						}
					}
				}
			}
			return changeList;
		}

		/// <summary>
		/// 特殊处理FormSize布局
		/// </summary>
		/// <param name="propValue"></param>
		/// <param name="basePropValue"></param>
		/// <param name="changeModel"></param>
		/// <returns></returns>
		private ElementChangeModel GetLayoutChange(object propValue, object basePropValue, ElementChangeModel changeModel)
		{
			// Because && binds tighter than ||, this is true when the tenant value is non-null and
			// either the base is null or the two string forms differ ignoring case. For example, a
			// tenant value of 800 with a null base gives Value "800" and BaseValue "". Two nulls,
			// or a null tenant value, return null.
			if (propValue != null && basePropValue != null && !StringUtils.EqualsIgnoreCase(propValue.ToString(), basePropValue.ToString()) || propValue != null && basePropValue == null)
			{
				changeModel.Value = propValue.ToString();
				changeModel.BaseValue = basePropValue == null ? string.Empty : basePropValue.ToString();
				changeModel.PropertyName = changeModel.PropertyName;
				return changeModel;
			}
			return null;
		}

		/// <summary>
		/// 元数据LayoutInfo By Mircolayout容器
		/// </summary>
		/// <param name="formMetadata"></param>
		/// <param name="includeInherit">true 包含全部元素， false 仅包含继承元素</param>
		/// <returns></returns>
		public Dictionary<string, Appearance> GetAppearances(FormMetadata formMetadata, bool includeInherit)
		{
			//现只能支持mirco布局容器
			List<Appearance> appesrances = formMetadata.LayoutInfos[0].Appearances;
			// Only the first layout's appearances are collected. The inherit filter and the
			// overwrite on duplicate keys work as in GetMetaElements.
			Dictionary<string, Appearance> apps = new Dictionary<string, Appearance>();
			foreach (Appearance element in appesrances)
			{
				bool isInherit = element.IsInheritElement;
				if (isInherit || includeInherit)
				{
					apps[element.Key] = element;
				}
			}
			return apps;
		}


		/// <summary>
		/// 元数据LayoutInfo By Mircolayout容器中与给定集合同键的元素
		/// </summary>
		/// <param name="formMetadata"></param>
		/// <returns></returns>
		public Dictionary<string, Appearance> GetBaseAppearances(FormMetadata formMetadata, Dictionary<string, Appearance> dic)
		{
			//现只能支持mirco布局容器
			List<Appearance> appesrances = formMetadata.LayoutInfos[0].Appearances;
			// Keeps the first-layout appearances of this form whose Key is present in dic. Keys
			// from dic with no match here are left out.
			Dictionary<string, Appearance> apps = new Dictionary<string, Appearance>();
			foreach (Appearance element in appesrances)
			{
				if (dic.Keys.Contains(element.Key))
				{
					apps[element.Key] = element;
				}
			}
			return apps;
		}

		/// <summary>
		/// 返回变更集
		/// </summary>
		/// <param name="curDictionary"></param>
		/// <param name="baseDictionary"></param>
		/// <param name="model"></param>
		/// <param name="isAllChange"></param>
		/// <returns></returns>
		public List<ElementChangeModel> GetChangeList(Dictionary<string, Kingdee.BOS.Core.Metadata.Appearance> curDictionary, Dictionary<string, Kingdee.BOS.Core.Metadata.Appearance> baseDictionary, DomainModel model, bool isAllChange)
		{
			List<ElementChangeModel> changeList = new List<ElementChangeModel>();
			// Appearances that exist only on the tenant side are skipped. Each shared key
			// contributes whatever GetAppChangeList finds, in curDictionary's enumeration order.
			foreach (var item in curDictionary)
			{
				if (baseDictionary.Keys.Contains(item.Key))
				{
					var baseElement = baseDictionary[item.Key];
					List<ElementChangeModel> elementChangeList = GetAppChangeList(item.Value, baseElement, model, isAllChange);
					if (elementChangeList != null)
					{
						changeList.AddRange(elementChangeList);
					}
				}
			}
			return changeList;
		}

		#endregion
	}
}
