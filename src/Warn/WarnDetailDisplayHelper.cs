/*
 * Builds the key/value dictionary shown on an alert message's detail page from one data row's
 * variables. For each display field set on the scheme it prefers the mapped "_Value" entry,
 * reducing decimals to their shortest form. Otherwise it falls back to the raw row value.
 * AddDisplayFields keeps keys unique by appending the entry id.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;                
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn
{
	/// <summary>
	/// 监控消息跳转页面的数据源字典帮助类
	/// </summary>
	public class WarnDetailDisplayHelper
	{
		/// <summary>
		/// 根据数据行变量获取监控消息跳转页面需要的数据字典
		/// </summary>
		/// <param name="rowVariables">数据行变量</param>
		/// <param name="ctx">上下文</param>
		/// <param name="warnId">监控方案Id</param>
		/// <returns>展示字段Key与Value</returns>
		public static Dictionary<string, object> GetDisplayFieldKeyValue(VariableValueDictionary rowVariables, Context ctx, string warnId)
		{
			WarnDisplayFieldCollection displayCollection = ServiceHelper.GetService<IWarnService>().GetWarnDisplayFieldByWarnID(ctx, warnId);
			Dictionary<string, object> displayFields = new Dictionary<string, object>();
			foreach (WarnDisplayField item in displayCollection)
			{
				var fieldValueRef = rowVariables.GetObjectRealValue("{" + item.FullKey + "}");
				//映射字段取值
				var fieldValue = rowVariables.GetObjectRealValue("{" + item.FullKey + "}_Value");
				if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue))
				{
					// Decimals are reduced to an int or a trimmed decimal: 12.500 becomes 12.5,
					// 3.000 becomes int 3, and 0.00 becomes int 0.
					if (fieldValue is decimal)
					{
						decimal decimalResult = 0;
						int intResult = 0;
						string temp = fieldValue.ToString();                           
						//数据特殊情况处理                           
						if (temp.IndexOf(".") > 0)
						{
							temp = temp.TrimEnd('0');
							temp = temp.TrimEnd('.');
						}
						// A whole number beyond int range is kept as a decimal; a
						// failed decimal parse gives 0.
						if (temp.IndexOf(".") < 0 && int.TryParse(temp, out intResult))
						{
							fieldValue = intResult;
						}
						else
						{
							decimal.TryParse(temp, out decimalResult);
							fieldValue = decimalResult;
						}
					}
					AddDisplayFields(displayFields, item.Key, ObjectUtils.GetString(item.EntryId), fieldValue);
				}
				else
				{
					if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValueRef))
					{
						if (!item.FullKey.StartsWith("WS."))
						{ //普通字段传入key值
							AddDisplayFields(displayFields, item.Key, ObjectUtils.GetString(item.EntryId), fieldValueRef);
						}
						else
						{   //特殊字段传入WS.xxx
							// Special "WS." fields are keyed by the full key without dots, e.g.
							// "WS.X" as "WSX"; if both values are blank the field is skipped.
							AddDisplayFields(displayFields, item.FullKey.Replace(".", ""), ObjectUtils.GetString(item.EntryId), fieldValueRef);
						}
					}
				}
			}
			return displayFields;
		}
		/// <summary>
		/// 向字典中添加展示字段
		/// </summary>
		/// <param name="displayfields">搜集展示字段的容器字典</param>
		/// <param name="key">字段Key值</param>
		/// <param name="entryid">字段若为平铺分录则传入分录FID=UnCompentEntryValues，若为交叉表时则传对应行号和列号</param>
		/// <param name="value">值</param>
		public static void AddDisplayFields(Dictionary<string, object> displayfields, string key, string entryid, object value)
		{
			// A repeated key is stored as key + "_" + entry id, e.g. "Qty_5"; a second repeat with
			// the same entry id makes Dictionary.Add throw.
			if (!displayfields.ContainsKey(key))
			{
				displayfields.Add(key, value);
				return;
			}
			else
			{
				displayfields.Add(key + "_" + entryid, value);
			}
		}
	}
}
