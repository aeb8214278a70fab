/*
 * Builds an HTML table that summarises the bill held in BOSDynamicRow, for pushing to mobile
 * messaging: head fields come first, then up to ten detail rows. A caller sets Context and
 * BOSDynamicRow, then calls CheckIsUseXunTong or CheckIsUseWeiXin. Either check reads the mobile
 * form configuration and fills the shared key lists, entry key and row marker. Only after that
 * does GetDigest produce content, because with no head keys it returns an empty string.
 * CreateDigest assembles templates whose {FieldKey} placeholders are filled from GetValue, which
 * turns raw model values into display text, and SetFieldValue, which HTML-encodes them.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DependencyRules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    /// <summary>
    /// Virtual ReadTemplate and ReadRowTemplate let a subclass change the HTML layout; the
    /// placeholders they emit must still be {FieldKey} and the row marker, or CreateDigest has
    /// nothing to fill.
    /// </summary>
    public class XunTongBillHtmlBuilder
    {
        #region Private Field

        /// <summary>
        /// Head field keys, taken from configuration entry rows marked as head fields; each one
        /// becomes a two-cell row in the head template and a {key} placeholder that is filled once.
        /// </summary>
        protected List<string> _billFieldKey = new List<string>();

        /// <summary>
        /// Detail field keys; each detail row of the digest repeats one table row per key, filled
        /// from that row's values.
        /// </summary>
        protected List<string> _billEntryFieldKey = new List<string>();

        /// <summary>
        /// Key of the detail entity named by FEntryMarkID, used to count detail rows in the model.
        /// </summary>
        protected string _entryKey = string.Empty;

        /// <summary>
        /// 明细行数据标记
        /// </summary>
        protected string _entryRowDatasFlag = string.Empty;
        private const string sFormConfig = "BAS_MobileFormConfig";
        private const string sIsUseXunTong = "IsUseXunTong";
        private const string sIsUseWeiXin = "IsUseWeiXin";
        private const string sEntryMarkID = "FEntryMarkID";
        private const string sMobileFormConfigEntry = "BAS_MobileFormConfigEntry";
        private const string sIsHeadField = "IsHeadField";
        private const string sFFieldKey = "FFieldKey";
        private const int iDigestCols = 1;
        #endregion

        #region Publish Field

        /// <summary>
        /// Source of the bill model, whose Model supplies field metadata, row counts and values; it
        /// must be set before GetDigest.
        /// </summary>
        public BOSDynamicRow BOSDynamicRow { get; set; }

        /// <summary>
        /// Used by the metadata and view service calls, so it must be set before either check
        /// method runs.
        /// </summary>
        public Context Context { get; set; }

        #endregion

        /// <summary>
        /// 获取摘要内容
        /// </summary>
        /// <returns></returns>
        public string GetDigest()
        {
            return CreateDigest();
        }

        /// <summary>
        /// 判断当前单据是否开启是否启用讯通推送
        /// </summary>
        /// <param name="formId">单据标识</param>
        /// <returns>控制讯通推送功能标志</returns>
        public bool CheckIsUseXunTong(string formId)
        {
            // Loads the bill's own form metadata only to take the key of its first entity, which
            // the filter below uses as its entity key.
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetadata = metaDataService.Load(Context, formId, true) as FormMetadata;
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            OQLFilter filter = new OQLFilter();
            // Matches configuration records whose bill type equals formId and whose forbid status
            // is 'A'; single quotes are doubled so the id stays inside the SQL literal, and a null
            // formId becomes an empty string.
            filter.Add(new OQLFilterHeadEntityItem()
            {
                EntityKey = formMetadata.BusinessInfo.Entrys[0].Key,
                FilterString = "FBILLType='" + (formId ?? string.Empty).Replace("'", "''") + "' AND FFORBIDSTATUS='A' "
            });
            List<SelectorItemInfo> fields = new List<SelectorItemInfo>();
            fields.Add(new SelectorItemInfo("FBillType"));
            fields.Add(new SelectorItemInfo("FIsUseXunTong"));
            fields.Add(new SelectorItemInfo(sEntryMarkID));
            fields.Add(new SelectorItemInfo(sFFieldKey));
            fields.Add(new SelectorItemInfo("FIsHeadField"));
            DynamicObject[] dataObjs = viewService.Load(Context, sFormConfig, fields, filter);
            DynamicObject configObj = null;
            // When several configuration records match, only the first one is used.
            if (dataObjs.Length > 0)
            {
                configObj = dataObjs[0];
            }
            // The flag is compared through its string form in upper case, so a boolean true passes
            // whatever its casing.
            if (configObj != null &&
                configObj[sIsUseXunTong].ToString().ToUpperInvariant() == "TRUE")
            {
                // Field keys are loaded only on success, so a false result leaves the key lists
                // unchanged and GetDigest then returns empty.
                GetFieldKeyForXunTong(configObj);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 判断当前单据是否开启是否启用微信推送
        /// </summary>
        /// <param name="formId">单据标识</param>
        /// <returns>控制微信推送功能标志</returns>
        public bool CheckIsUseWeiXin(string formId)
        {
            // Same lookup as CheckIsUseXunTong; only the flag field that is read differs.
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetadata = metaDataService.Load(Context, formId, true) as FormMetadata;
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            OQLFilter filter = new OQLFilter();
            filter.Add(new OQLFilterHeadEntityItem()
            {
                EntityKey = formMetadata.BusinessInfo.Entrys[0].Key,
                FilterString = "FBILLType='" + (formId ?? string.Empty).Replace("'", "''") + "' AND FFORBIDSTATUS='A' "
            });
            List<SelectorItemInfo> fields = new List<SelectorItemInfo>();
            fields.Add(new SelectorItemInfo("FBillType"));
            fields.Add(new SelectorItemInfo("FIsUseWeiXin"));
            fields.Add(new SelectorItemInfo(sEntryMarkID));
            fields.Add(new SelectorItemInfo(sFFieldKey));
            fields.Add(new SelectorItemInfo("FIsHeadField"));
            DynamicObject[] dataObjs = viewService.Load(Context, sFormConfig, fields, filter);
            DynamicObject configObj = null;
            if (dataObjs.Length > 0)
            {
                configObj = dataObjs[0];
            }
            if (configObj != null &&
                configObj[sIsUseWeiXin].ToString().ToUpperInvariant() == "TRUE")
            {
                // Field keys are loaded by the same routine as in the XunTong check, so both
                // channels share one layout.
                GetFieldKeyForXunTong(configObj);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <param name="billData">单据体</param>
        private void GetFieldKeyForXunTong(DynamicObject billData)
        {
            // Trimmed so that the key matches the model's entity key and the marker built below.
            _entryKey = billData[sEntryMarkID].ToString().Trim();
            // Example: entry key FEntity gives the marker "{ FEntityRows}"; ReadTemplate writes
            // this exact text and CreateDigest replaces it, so both must read this field.
            _entryRowDatasFlag = "{ " + _entryKey + "Rows}";
            DynamicObjectCollection dataObjs = billData[sMobileFormConfigEntry]
                as DynamicObjectCollection;
            // Each configuration entry row goes into exactly one list, decided by its head flag;
            // keys are appended, so the lists gather keys from every successful check on this
            // instance.
            for (int i = 0; i < dataObjs.Count; i++)
            {
                DynamicObject dataObj = dataObjs[i];
                if (dataObj[sIsHeadField].ToString().ToUpperInvariant() == "TRUE")
                {
                    _billFieldKey.Add(dataObj[sFFieldKey].ToString());
                }
                else
                {
                    _billEntryFieldKey.Add(dataObj[sFFieldKey].ToString());
                }
            }
        }

        #region Private Function

        /// <summary>
        /// 创建摘要内容
        /// </summary>
        /// <returns></returns>
        private string CreateDigest()
        {
            string result = "";
            // Without head keys no digest is built, even when detail keys exist.
            if (_billFieldKey.Count == 0)
            {
                return result;
            }
            // The head template holds one {key} per head field, and each is replaced with that
            // field's value.
            string template = ReadTemplate();
            object value;
            foreach (string key in _billFieldKey)
            {
                value = GetValue(key);
                template = SetFieldValue(template, key, value);
            }
            // The two row templates differ only in background: detail rows 0, 2 and 4 use the
            // shaded one, and rows 1 and 3 use the plain one.
            string rowTemp = ReadRowTemplate();
            string bgRowTemp = ReadRowTemplate("#f5fafe");
            StringBuilder bindMsg = new StringBuilder();
            // Detail rows are capped at ten: with 25 rows in the model, indexes 0 to 9 are
            // rendered, and with 0 rows the marker is replaced by nothing.
            int rows = BOSDynamicRow.Model.GetEntryRowCount(_entryKey); //明细信息取10行
            for (int i = 0; i < rows && i < 10; i++)
            {
                string tempRow;
                if (i % 2 == 0)
                {
                    tempRow = bgRowTemp;
                }
                else
                {
                    tempRow = rowTemp;
                }
                // Each key's value is read for row i, so the placeholders in this copy of the
                // template get that row's data.
                foreach (string key in _billEntryFieldKey)
                {
                    value = GetValue(key, i);
                    tempRow = SetFieldValue(tempRow, key, value);
                }
                bindMsg.Append(tempRow);
            }
            // With no detail keys, ReadTemplate wrote no marker, and this replace leaves the
            // template as it is.
            result = template.Replace(_entryRowDatasFlag, bindMsg.ToString());
            return result;
        }
        /// <summary>
        /// 获取对象字段字的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private object GetValue(string key, int row = -1)
        {
            object valueObj;
            // Unknown keys give null, which SetFieldValue turns into an empty cell.
            Field findField = BOSDynamicRow.Model.BillBusinessInfo.GetField(key);
            if (findField == null)
            {
                return null;
            }
            // Head and sub-head fields are read without a row index; all other fields use the
            // given row, so entry fields need row to be a valid index.
            if (findField.Entity is HeadEntity || findField.Entity is SubHeadEntity)
            {
                valueObj = BOSDynamicRow.Model.GetValue(key);
            }
            else
            {
                valueObj = BOSDynamicRow.Model.GetValue(key, row);
            }
            // An item class type value holds a form id and is shown as that form's metadata name.
            if (findField is ItemClassTypeField && valueObj !=null)
            {
                return GetFormName(valueObj.ToString());
            }
            if (findField is DateField && valueObj != null)
            {
                // Dates are cut to year-month-day, dropping the time part.
                return ((DateTime)valueObj).ToString("yyyy-MM-dd");
            }
            // Amounts, prices and quantities are rounded to the digits of their control currency
            // or unit; when that object is missing or has Id 0, the raw value falls through to the
            // final return.
            if (findField is AmountField)
            {
                AmountField amountField = findField as AmountField;
                DynamicObject currencyObj = BOSDynamicRow.Model.GetValue(amountField.ControlFieldKey, row) as DynamicObject;
                if (currencyObj != null && Convert.ToInt64(currencyObj["Id"]) != 0) //币别
                {
                    int amountDigits = Convert.ToInt32(currencyObj["AmountDigits"]);
                    // Math.Round on a decimal rounds half to even: 12.345 with AmountDigits 2
                    // gives 12.34, and 12.355 gives 12.36.
                    return Math.Round((decimal)valueObj, amountDigits);
                }
            }
            else if (findField is PriceField)
            {
                PriceField priceField = findField as PriceField;
                DynamicObject currencyObj = BOSDynamicRow.Model.GetValue(priceField.ControlFieldKey, row) as DynamicObject;
                if (currencyObj != null && Convert.ToInt64(currencyObj["Id"]) != 0) //币别
                {
                    int priceDigit = Convert.ToInt32(currencyObj["PriceDigits"]);
                    return Math.Round((decimal)valueObj, priceDigit);
                }
            }
            else if (findField is QtyField)
            {
                QtyField qtyField = findField as QtyField;
                DynamicObject unitObj = BOSDynamicRow.Model.GetValue(qtyField.ControlFieldKey, row) as DynamicObject;
                if (unitObj != null && Convert.ToInt64(unitObj["Id"]) != 0)  //单位
                {
                    int qtyDigit = Convert.ToInt32(unitObj["Precision"]);
                    return Math.Round((decimal)valueObj, qtyDigit);
                }
            }
            else if (findField is BasePropertyField)
            {
                // A base property field shows a property of the base data object held in its
                // control field, read from the head or from the given row in the same way as the
                // field itself; any gap returns an empty string.
                BasePropertyField basePropertyField = findField as BasePropertyField;
                string ctlKey = findField.ControlFieldKey;
                DynamicObject keyObj;
                if (findField.Entity is HeadEntity || findField.Entity is SubHeadEntity)
                {
                    keyObj = BOSDynamicRow.Model.GetValue(ctlKey) as DynamicObject;
                }
                else
                {
                    keyObj = BOSDynamicRow.Model.GetValue(ctlKey, row) as DynamicObject;
                }
                // The property name comes from the source field, and the check on the object's
                // type properties stops it indexing a property the loaded object lacks.
                if (keyObj != null &&
                    keyObj.DynamicObjectType.Properties.Contains(basePropertyField.SourceField.PropertyName) &&
                    keyObj[basePropertyField.SourceField.PropertyName] != null)
                {
                    return keyObj[basePropertyField.SourceField.PropertyName].ToString();
                }
                return "";
            }
            else if (findField is CheckBoxField)
            {
                // Check boxes render as localized yes or no text; any value whose text is not
                // "true" counts as no.
                if (valueObj.ToString().ToUpperInvariant() == "TRUE")
                {
                    return ResManager.LoadKDString("是", "002525030022958", SubSystemType.BOS);
                }
                else
                {
                    return ResManager.LoadKDString("否", "002525030022959", SubSystemType.BOS);
                }
            }
            else if (findField is BillStatusField)
            {
                BillStatusField billStatusField = findField as BillStatusField;
                // Status and combo values are mapped to their display names by the field itself.
                return billStatusField.GetStatusName(valueObj);
            }
            else if (findField is ComboField)
            {
                ComboField comboField = findField as ComboField;
                return comboField.GetEnumItemName(valueObj);
            }
            else if (findField is BaseDataField)
            {
                BaseDataField baseDataField = findField as BaseDataField;
                // Base data fields that lack either a number or a name property render as empty.
                if ((baseDataField.NumberProperty == null) || (baseDataField.NameProperty == null))
                {
                    return "";
                }
                DynamicObject dataObj = valueObj as DynamicObject;
                string propertyName = baseDataField.NameProperty.PropertyName;  //名称
                // The name is shown unless the field displays the lookup object's number field, in
                // which case the number is shown.
                if ((baseDataField.LookUpObject != null)
                      && (baseDataField.SrcDisplayFieldName == baseDataField.LookUpObject.NumberFieldName))
                {
                    propertyName = baseDataField.NumberProperty.PropertyName; //编码
                }
                // When the chosen property is empty, the DynamicObject itself is returned, so
                // SetFieldValue falls back to its Name, or to its Number for FMaterialId.
                if (dataObj != null)
                {
                    object tempvalue = dataObj[propertyName];
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tempvalue))
                    {
                        valueObj = tempvalue.ToString();
                    }
                }
            }
            // Other field types, and amounts, prices and quantities without usable control
            // objects, return the model value as read.
            return valueObj;
        }
        /// <summary>
        /// 获取单据类型名称
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        private object GetFormName(string formId)
        {
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            // Loads the full metadata for the form id only to return its Name.
            return metaDataService.Load(Context, formId, true).Name;
        }
        /// <summary>
        /// 模板替换
        /// </summary>
        /// <param name="rowTemp"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SetFieldValue(string rowTemp, string key, object value)
        {
            // Replace swaps every occurrence of {key}; a null value blanks the placeholder.
            if (value == null)
            {
                rowTemp = rowTemp.Replace("{" + key + "}", "");
            }
            else if (value is DynamicObject)
            {
                // The key is matched ignoring case, so FMATERIALID also shows the number.
                if (key.Equals("FMaterialId", StringComparison.OrdinalIgnoreCase))
                {
                    rowTemp = rowTemp.Replace("{" + key + "}", WebUtility.HtmlEncode(((DynamicObject)value)["Number"].ToString()));  //编码替换
                }
                else
                {
                    rowTemp = rowTemp.Replace("{" + key + "}", WebUtility.HtmlEncode(((DynamicObject)value)["Name"].ToString()));  //名称替换
                }
            }
            else
            {
                // Every value is HTML-encoded, so characters such as < and & in the data show as
                // text instead of altering the table.
                rowTemp = rowTemp.Replace("{" + key + "}", WebUtility.HtmlEncode(value.ToString()));
            }
            return rowTemp;
        }
        /// <summary>
        /// 读取表单
        /// </summary>
        /// <returns> HTML Documents</returns>
        protected virtual string ReadTemplate()
        {
            BusinessInfo billBusinessInfo = BOSDynamicRow.Model.BillBusinessInfo;
            StringBuilder sb = new StringBuilder();
            sb.Append(" ");
            sb.AppendLine("<table border=1px width=\"100%\" cellSpacing=0 cellPadding=0  style=\" font-size:12px;border-collapse: collapse;border:1px solid #cad9ea; color:#666;\" >");
            // The heading row spans both cells, matching the label and value columns that each
            // field row has.
            sb.AppendLine("<tr style=\"HEIGHT: 25px\">").AppendLine("<td colspan=2><B>")
                  .Append(ResManager.LoadKDString("单据信息", "002525030026645", SubSystemType.BOS))
                  .Append("</B></td>")
                  .AppendLine("</tr>");
            for (int index = 0; index < _billFieldKey.Count; index++)
            {
                // Keys missing from the bill's metadata get no row, so their placeholders never
                // appear.
                Field findField = billBusinessInfo.GetField(_billFieldKey[index]);
                if (findField != null)
                {
                    GetFieldTemplate(sb, findField);
                }
            }
            // The detail heading and the row marker are written only when detail keys exist.
            if (_billEntryFieldKey.Count > 0)
            { //明细表头字段
                sb.AppendLine("<tr style=\"HEIGHT: 25px\">").AppendLine("<td colspan=2><B>")
                  .Append(ResManager.LoadKDString("明细信息", "002525030026646", SubSystemType.BOS))
                  .Append("</B></td>")
                  .AppendLine("</tr>");
                sb.AppendLine(_entryRowDatasFlag);  //插入明细行数据标记
            }
            sb.AppendLine("</table>");
            return sb.ToString();
        }
        /// <summary>
        /// 字段字符串
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="field"></param>
        /// <param name="sColor">背景颜色</param>
        private void GetFieldTemplate(StringBuilder temp, Field field, string sColor = null)
        {
            if (temp == null)
            {
                throw new ArgumentNullException("temp");
            }
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            // Any non-blank sColor gives the fixed shaded background; the color text that is
            // passed in is not written into the row.
            if (!string.IsNullOrWhiteSpace(sColor))
            {
                temp.AppendLine("    <tr style=\"height: 23px; background-color:#f5fafe; \">");
            }
            else
            {
                temp.AppendLine("    <tr style=\"height: 23px; \">");
            }
            temp.Append("        <td style=\"width: 140px; text-align:left\">");
            // The label cell holds the field's display name, and the value cell holds its {key}
            // placeholder for later replacement.
            temp.AppendLine("            " + field.Name + "</td>");
            temp.Append("        <td style=\"text-align:right\">");
            temp.AppendLine("           {" + field.Key + "}</td>");
            temp.AppendLine("    </tr>");
        }
        /// <summary>
        /// 读取行模板
        /// </summary>
        /// <param name="sColor"></param>
        /// <returns></returns>
        protected virtual string ReadRowTemplate(string sColor = null)
        {
            BusinessInfo billBusinessInfo = BOSDynamicRow.Model.BillBusinessInfo;
            StringBuilder sb = new StringBuilder();
            // Returns an empty string when there are no detail keys, so each detail row then adds
            // nothing.
            if (_billEntryFieldKey.Count > 0)
            { //明细表头字段
                for (int index = 0; index < _billEntryFieldKey.Count; index++)
                {
                    Field findField = billBusinessInfo.GetField(_billEntryFieldKey[index]);
                    if (findField != null)
                    {
                        GetFieldTemplate(sb, findField, sColor);
                    }
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
