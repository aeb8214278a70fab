/*
 * Builds the key/value dictionary for an alert message card from one data row's variables. It asks
 * the warn service for the card fields set on the scheme. For each field it looks up the mapped
 * value and then the raw value in the row, and stores whichever is non-blank through
 * AddDisplayFields, which keeps keys unique by adding the entry id.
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
	/// 监控消息卡片的数据源字典帮助类
	/// </summary>
	public class WarnCardSetHelper
	{
		/// <summary>
		/// 根据数据行变量获取监控消息卡片需要的数据字典
		/// </summary>
		/// <param name="rowVariables">数据行变量</param>
		/// <param name="ctx">上下文</param>
		/// <param name="warnId">监控方案Id</param>
		/// <returns>展示字段Key与Value</returns>
		public static Dictionary<string, object> GetWarnCardFieldKeyValue(VariableValueDictionary rowVariables, Context ctx, string warnId)
		{
			WarnCardSetFieldCollection warnCardFields = ServiceHelper.GetService<IWarnService>().GetWarnCardSetFieldByWarnID(ctx, warnId);
			Dictionary<string, object> displayFields = new Dictionary<string, object>();
			foreach (WarnCardSetField item in warnCardFields)
			{
				// Raw value looked up by the braced full key; a mapped value stored under the same
				// key plus "_Value" takes priority below.
				var fieldValueRef = rowVariables.GetObjectRealValue("{" + item.FullKey + "}");
				//映射字段取值
				var fieldValue = rowVariables.GetObjectRealValue("{" + item.FullKey + "}_Value");
				if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue))
				{  //优先使用映射的值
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
							// Keys starting with "WS." are stored with their dots removed, so
							// "WS.X" becomes "WSX"; a field whose values are both blank is left
							// out.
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
		/// <param name="displayfields">搜集卡片需要数据源的容器字典</param>
		/// <param name="key">字段Key值</param>
		/// <param name="entryid">字段若为平铺分录则传入分录FID=UnCompentEntryValues，若为交叉表时则传对应行号和列号</param>
		/// <param name="value">值</param>
		public static void AddDisplayFields(Dictionary<string, object> displayfields, string key, string entryid, object value)
		{
			// The first field with a key uses the bare key; a repeat gets "_" plus the entry id,
			// so key "Qty" with entry id 5 becomes "Qty_5". A further repeat with the same entry
			// id makes Dictionary.Add throw.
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
