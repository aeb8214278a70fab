/*
 * Metadata service plug-in for a dynamic form whose AfterRead only defers to the base class.
 * ChangeUserLicGroup prunes the options of the FAppGroup combo field by product license type. A
 * Cloud product drops the values in removeFailedCloudList, and a Project product drops those in
 * removeSucceedCloudList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.VerificationHelper;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
	/// <summary>
	/// 资源服务插件
	/// </summary>
	public class UserMetaDataServicePlugIn : Kingdee.BOS.Core.Metadata.ServicePlugIn.AbstractDynamicFormMetaServicePlugIn
	{
		public override void AfterRead(AfterMetaReadArgs e)
		{
			base.AfterRead(e);
		}

		/// <summary>
		/// 修改form的权益组的ComboItem
		/// </summary>
		/// <param name="e"></param>
		private void ChangeUserLicGroup(AfterMetaReadArgs e)
		{
			FormMetadata metadata = e.MetaData;
			// 字段
			BusinessInfo bizInfo = metadata.BusinessInfo;
			// 需移除的应用分组
			string[] removeFailedCloudList = new string[] { "Pro", "All", "BOS", "GYSXTPT", "CRM", "B2B_CP", "SFSFactory", "PLM_Doc", "PLM_Data", "PLM_CAD", "BOS_ISV" };
			string[] removeSucceedCloudList = new string[] { "FIN", "MA", "SCM", "EmployeeService", "SupplierCollaboration", "MFG", "WisdomWorkshop", "QM", "DeviceCloud", "AllChannels", "BBC", "PLM", "DataServiceCloud", "BOS_Integration", "BOS_Indie", "BOS_Mobile", "DesignSoftwareIntegration" };

			// Only the first FAppGroup combo field is edited: the loop ends after it, or at once
			// if its item collection is missing.
			foreach (Field field in bizInfo.GetFieldList())
			{
				if (field is ComboField && field.Key == "FAppGroup")
				{
					ComboField comboField = (ComboField)field;
					DynamicObject dynamicObj = comboField.EnumObject;
					DynamicObjectCollection dyObjCollection = EnumObject.ItemsProperty.GetValue(dynamicObj) as DynamicObjectCollection;
					if (dyObjCollection == null) break;
					var productmodel = ProductModelContainerFactory.TryGetCurrent(e.Context).KDProduct;
					// Iterating from the end means that removing an item does not shift the items
					// still to be visited.
					for (int i = dyObjCollection.Count - 1; i >= 0; i--)
					{
						var subField = dyObjCollection[i];
						var value = EnumItem.ValueProperty.GetValue(subField);
						if (value != null)
						{
							// Values are trimmed and then matched case-sensitively, so ' FIN '
							// matches but 'fin' does not.
							string group = value.ToString().Trim();
							if (productmodel.ProductType == ProductLicType.Cloud && removeFailedCloudList.Contains(group))
							{
								dyObjCollection.Remove(subField);
							}
							if (productmodel.ProductType == ProductLicType.Project && removeSucceedCloudList.Contains(group))
							{
								dyObjCollection.Remove(subField);
							}
						}
					}
					break;
				}
			}

		}
	}
}
