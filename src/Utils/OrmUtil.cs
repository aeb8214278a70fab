/*
 * Extension and static helpers over the platform's dynamic ORM objects. They read and write a
 * property found either by case-insensitive name or through a field's metadata, turn Dcxml text
 * into a DynamicObject using form metadata, and query a form's rows by primary-key ids. The
 * getters catch every exception and return the caller's default, so a missing property, a failed
 * conversion and a bad cast all look the same to the caller. The string overload of
 * DeserializeFromString loads the form's BusinessInfo through GetBusinessInfo on each call, then
 * hands off to the BusinessInfo overload.
 */
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
namespace Kingdee.BOS.App.Core.Utils
{
	/// <summary>
	/// ormutil
	/// </summary>
	public static class OrmUtil
	{
		/// <summary>
		/// 动态获取(动态表单的)属性的值
		/// </summary>
		public static T GetDynamicObjectItemValue<T>(this DynamicObject dynamicObject, string propertyName, T defValue = default(T))
		{
			T result;
			try
			{
				DynamicProperty dynamicProperty = null;
				// Linear scan with culture-insensitive, case-insensitive matching where the first
				// match wins, so "FName" and "fname" find the same property.
				foreach (DynamicProperty property in dynamicObject.DynamicObjectType.Properties)
				{
					if (property.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
					{
						dynamicProperty = property;
						break;
					}
				}
				if (dynamicProperty == null)
				{
					return defValue;
				}
				object value = dynamicProperty.GetValue(dynamicObject);
				// Value types go through Convert.ChangeType, so a stored decimal can be read as an
				// int; a null value makes ChangeType throw, which lands in the catch and yields
				// defValue.
				if (typeof(T).IsSubclassOf(typeof(ValueType)))
				{
					return (T)Convert.ChangeType(value, typeof(T));
				}
				if (value == null)
				{
					return defValue;
				}
				return (T)value;
			}
			catch
			{
				result = defValue;
			}
			return result;
		}

		/// <summary>
		/// 获取字段的动态属性值
		/// </summary>
		public static T GetDynamicObjectItemValue<T>(this DynamicObject dynamicObject, Field field, T defValue = default(T))
		{
			T result;
			try
			{
				DynamicProperty dynamicProperty = field.DynamicProperty;
				// A base-data field read as a value type uses the field's RefIDDynamicProperty
				// instead of its own property, so asking for a long reads that property's stored
				// value.
				if (field is BaseDataField && typeof(T).IsSubclassOf(typeof(ValueType)))
				{
					dynamicProperty = ((BaseDataField)field).RefIDDynamicProperty;
				}
				if (dynamicProperty == null)
				{
					return defValue;
				}
				object value = dynamicProperty.GetValue(dynamicObject);
				if (typeof(T).IsSubclassOf(typeof(ValueType)))
				{
					result = (T)Convert.ChangeType(value, typeof(T));
				}
				else
				{
					// Unlike the string overload, a null value is returned as null for reference
					// types here instead of defValue.
					result = (T)value;
				}
			}
			catch
			{
				result = defValue;
			}
			return result;
		}

		/// <summary>
		/// dynamicObjectsetvalue
		/// </summary>
		public static void SetDynamicObjectItemValue(this DynamicObject dynamicObject, string propertyName, object value)
		{
			DynamicProperty dynamicProperty = null;
			foreach (DynamicProperty property in dynamicObject.DynamicObjectType.Properties)
			{
				if (property.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
				{
					dynamicProperty = property;
					break;
				}
			}
			// When no property matches, the call does nothing and reports nothing.
			if (dynamicProperty != null)
			{
				dynamicProperty.SetValue(dynamicObject, value);
			}
		}

		/// <summary>
		/// 将字符串反序列化为动态表单对象（格式为Dcxml格式的动态表单对象）
		/// </summary>
		public static DynamicObject DeserializeFromString(Context ctx, string formid, string xml)
		{
			return OrmUtil.DeserializeFromString(OrmUtil.GetBusinessInfo(ctx, formid), xml);
		}

		/// <summary>
		/// getbusinessinfo
		/// </summary>
		public static BusinessInfo GetBusinessInfo(Context ctx, string formid)
		{
			IMetaDataService metaDataService = new MetaDataService();
			return ((FormMetadata)metaDataService.Load(ctx, formid, true)).BusinessInfo;
		}

		/// <summary>
		/// 将字符串反序列化为动态表单对象（格式为Dcxml格式的动态表单对象）
		/// </summary>
		public static DynamicObject DeserializeFromString(BusinessInfo info, string xml)
		{
			DcxmlBinder dcxmlBinder = new DynamicObjectDcxmlBinder(info);
			DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(dcxmlBinder);
			// Primary-key values inside collections are ignored while deserializing, and the
			// binder's culture is fixed rather than taken from the caller's context.
			dcxmlSerializer.ColloctionIgnorePKValue = true;
			CultureInfo culture = new CultureInfo(2052);
			dcxmlBinder.Culture = culture;
			return (DynamicObject)dcxmlSerializer.DeserializeFromString(xml, null);
		}

		/// <summary>
		/// getdynobjs
		/// </summary>
		public static DynamicObjectCollection GetDynObjs(Context ctx, string formId, string pkName, List<long> lstPkId, List<string> lstFieldKey)
		{
			QueryService queryService = new QueryService();
			QueryBuilderParemeter queryBuilderParemeter = QueryUtil.BuilderQueryParam(pkName, lstPkId, lstFieldKey);
			queryBuilderParemeter.FormId = formId;
			return queryService.GetDynamicObjectCollection(ctx, queryBuilderParemeter, null);
		}
	}
}
