/*
 * Lists property changes of form plug-ins between two versions of a model. GetChangeList pairs old
 * and new plug-ins by Id, and for each plug-in present in both versions it hands an Update model
 * to the inherited GetPropertyChange. GetPropertyName then labels each changed plug-in property
 * with the plug-in's class name and a localized caption from PluginNameDictionary.
 */
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Resource;
using System.Collections;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.App.Core.MetaChange
{
	/// <summary>
	///  只在表单模型中，提供了插件集合，所以只解析表单模型中插件。
	/// </summary>
	class PlugInChangeType : DefaultMetaDataChangeType
	{
		/// <summary>
		/// <see cref="Kingdee.BOS.Core.MetaChange.AbstractMetaDataChangeType.GetChangeList"/>
		/// </summary>
		/// <param name="element"><see cref="Kingdee.BOS.Core.MetaChange.AbstractMetaDataChangeType.GetChangeList"/></param>
		/// <param name="propKey"><see cref="Kingdee.BOS.Core.MetaChange.AbstractMetaDataChangeType.GetChangeList"/></param>
		/// <param name="propName"><see cref="Kingdee.BOS.Core.MetaChange.AbstractMetaDataChangeType.GetChangeList"/></param>
		/// <param name="curModelList"><see cref="Kingdee.BOS.Core.MetaChange.AbstractMetaDataChangeType.GetChangeList"/></param>
		/// <param name="preModelList"><see cref="Kingdee.BOS.Core.MetaChange.AbstractMetaDataChangeType.GetChangeList"/></param>
		/// <returns><see cref="Kingdee.BOS.Core.MetaChange.AbstractMetaDataChangeType.GetChangeList"/></returns>
		public override List<ElementChangeModel> GetChangeList(AbstractElement element, string propKey, string propName, IList curModelList, IList preModelList)
		{
			// If either list is missing, the method returns null rather than an empty list.
			if (curModelList == null || preModelList == null)
			{
				return null;
			}

			List<ElementChangeModel> result = new List<ElementChangeModel>();

			// Indexes the previous plug-ins by Id. A repeated Id keeps the last entry, and items
			// that are not PlugIn are skipped.
			Dictionary<string, PlugIn> preDic = new Dictionary<string, PlugIn>();
			foreach (object preItem in preModelList)
			{
				PlugIn pre = preItem as PlugIn;
				if (pre != null)
				{
					preDic[pre.Id] = pre;
				}
			}

			foreach (object curItem in curModelList)
			{
				PlugIn cur = curItem as PlugIn;
				if (cur != null)
				{
					PlugIn pre = null;
					if (preDic.ContainsKey(cur.Id))
					{
						pre = preDic[cur.Id];
					}

					// Only plug-ins found in both versions are compared; a plug-in that was added
					// or removed produces no entry here.
					if (pre != null)
					{
						EntityChangeModel model = new EntityChangeModel()
						{
							Element = element,
							Id = pre.Id,
							ParentId = element.Id,
							ChangeType = PropertyChangeType.Update,
							Level = 1,
							PropertyName = propName,
						};

						// A null comparison result adds nothing to the list.
						List<ElementChangeModel> changeList = GetPropertyChange(model, pre, cur);
						if (changeList != null)
						{
							result.AddRange(changeList);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// 获取变更属性名称 
		/// </summary>
		/// <param name="parentPropName"></param>
		/// <param name="propertyKey"></param>
		/// <param name="propertyType"></param>
		/// <returns></returns>
		protected override string GetPropertyName(string parentPropName, string propertyKey, object propertyType)
		{
			// Example: parent 'PlugIns', class 'A.B' and key 'IsEnabled' give 'PlugIns.A.B.'
			// followed by the IsEnabled caption. Keys not in the dictionary, or values that are
			// not PlugIn, use the base naming.
			if (propertyType is PlugIn && PluginNameDictionary.ContainsKey(propertyKey))
			{
				string classname = (propertyType as PlugIn).ClassName;//插件类名
				return string.Format("{0}.{1}.{2}", parentPropName, classname, PluginNameDictionary[propertyKey]);
			}

			return base.GetPropertyName(parentPropName, propertyKey, propertyType);
		}

		/// <summary>
		/// Property keys that get a plug-in caption. The lookup is case-sensitive, and the captions
		/// are loaded once for each instance.
		/// </summary>
		private Dictionary<string, LocaleValue> PluginNameDictionary = new Dictionary<string, LocaleValue>()
		{
			{"ClassName", new LocaleValue(ResManager.LoadKDString("插件类名", "0151515155404030039533", SubSystemType.FORM))},
			{"PlugInType", new LocaleValue(ResManager.LoadKDString("插件类型", "0151515155404030039534", SubSystemType.FORM))},
			{"IsExtendUnEdit", new LocaleValue(ResManager.LoadKDString("插件是否扩展不可修改", "0151515155404030039535", SubSystemType.FORM))},
			{"IsEnabled", new LocaleValue(ResManager.LoadKDString("启用", "0151515155404030039518", SubSystemType.FORM))},
			{"OrderId", new LocaleValue(ResManager.LoadKDString("顺序", "0151515155404030039532", SubSystemType.FORM))},
		};

	}
}
