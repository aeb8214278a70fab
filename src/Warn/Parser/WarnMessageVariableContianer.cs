/*
 * Builds the placeholder-to-value maps that warning messages are filled from. Message variables
 * are split into solution variables and data-source variables. Solution variables are read once
 * from the warning scheme's own record and cached together with the supplied values. Data-source
 * variables are read from each source row by GetDataSourceRowVariables, which then adds the cached
 * solution values. Keys have the form "{Key}", with an extra "{Key}_Code" entry for base-data
 * fields; rows arrive either as DataRow or as DynamicObject, and only the DynamicObject path
 * formats decimals and localizes bill-status values.
 */
using Kingdee.BOS.Contracts.Workflow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.App.Core.Warn.Formatter;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.Metadata.StatusElement;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public partial class WarnMessageVariableContianer
    {
        public WarnMessageVariableContianer(Dictionary<string, string> warnVariables, WarnMessageVeriable[] messageVariablies, FormMetadata warnSolutionMetadata, FormMetadata warnDataSourceMetadata, DynamicObject warnSolutionDynamicObject)
        {
            this.WarnMessageVariablies = messageVariablies;
            this.WarnSolutionMetadata = warnSolutionMetadata;
            this.WarnDataSourceMetadata = warnDataSourceMetadata;
            this.WarnSolutionDynamicObject = warnSolutionDynamicObject;
            this._warnVariables = warnVariables;
        }

        public WarnMessageVeriable[] WarnMessageVariablies { get; set; }

        public FormMetadata WarnDataSourceMetadata { get; set; }
        public FormMetadata WarnSolutionMetadata { get; set; }
        /// <summary>
        /// Both BusinessInfo properties throw if the matching metadata was passed as null.
        /// </summary>
        public BusinessInfo WarnDataSourceBusinessInfo
        {
            get
            {
                return this.WarnDataSourceMetadata.BusinessInfo;
            }
        }
        public BusinessInfo WarnSolutionBusinessInfo
        {
            get
            {
                return this.WarnSolutionMetadata.BusinessInfo;
            }
        }
        public DynamicObject WarnSolutionDynamicObject { get; set; }

        private Dictionary<string, string> _warnSolutionVariables;

        private Dictionary<string, string> _warnVariables;

        public Dictionary<string, string> WarnSolutionVariables
        {
            get
            {
                // The map is rebuilt whenever it is null or empty, so a scheme that yields no
                // values is recomputed on every access. Once filled, it is reused, and later
                // changes to the scheme object are not seen.
                if (this._warnSolutionVariables == null || this._warnSolutionVariables.Count < 1)
                {
                    this._warnSolutionVariables = GetWarnSolutionVariableValues();
                    WarnParserHelper.AddRangeDictionary(this._warnSolutionVariables, _warnVariables);
                }
                return this._warnSolutionVariables;
            }
        }

        public WarnMessageVeriable[] WarnSolutionMessageVariablies
        {
            get
            {
                // Solution variables are the non-data-source ones, minus the "Forgs" key, which is
                // left out of the lookup on the scheme record.
                return this.WarnMessageVariablies.Where(x => x.IsBelongToWarnDataSource == false && x.Key != "Forgs").ToArray();
            }
        }
        public WarnMessageVeriable[] DataSouceMessageVariablies
        {
            get
            {
                return this.WarnMessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();
            }
        }
        /// <summary>
        /// 消息本地化字段
        /// </summary>
        public int? LCID { get; set; }
        public Dictionary<string, string> GetWarnSolutionVariableValues()
        {
            // Without a scheme record there is nothing to read, so the result is an empty map and
            // WarnSolutionVariables tries again on its next access.
            if (this.WarnSolutionDynamicObject != null)
            {
                WarnRowData rowData = new WarnRowDynamicObject(this.WarnSolutionDynamicObject);
                Dictionary<string, string> returnValue = GetVariableValuesFromRowData(rowData, this.WarnSolutionMessageVariablies, this.WarnSolutionBusinessInfo);
                return returnValue;
            }
            return new Dictionary<string, string>();
        }
        public Dictionary<string, string> GetDataSourceRowVariables(Kingdee.BOS.Core.Warn.Message.WarnRowData rowData)
        {
            // Row values are gathered first, and the cached solution values are then merged in
            // through AddRangeDictionary.
            Dictionary<string, string> returnValue = GetVariableValuesFromRowData(rowData, this.DataSouceMessageVariablies, this.WarnDataSourceBusinessInfo);
            WarnParserHelper.AddRangeDictionary(returnValue, this.WarnSolutionVariables);
            return returnValue;
        }

        public Dictionary<string, string> GetVariableValuesFromRowData(Kingdee.BOS.Core.Warn.Message.WarnRowData rowData, WarnMessageVeriable[] messageVariablies, BusinessInfo info)
        {
            Dictionary<string, string> returnValue = new Dictionary<string, string>();
            // DataRow rows take values straight from columns named by FiledName. A missing column
            // skips the variable, and a DBNull cell becomes an empty string through ToString.
            if (rowData is WarnRowDataRow)
            {
                DataRow data = (rowData as WarnRowDataRow).DataRow;
                foreach (WarnMessageVeriable item in messageVariablies)
                {
                    string key = item.FiledName;
                    if (data.Table.Columns.Contains(key))
                    {
                        string oldValue = string.Empty;
                        string secondKey = string.Empty;
                        secondKey = string.Format("{{{0}}}", item.Key);
                        oldValue = (data[key] ?? "").ToString();
                        returnValue[secondKey] = oldValue;
                    }
                }
            }
            else
            {
                // Any other row must be a WarnRowDynamicObject, because the as-cast below is used
                // without a check.
                foreach (WarnMessageVeriable item in messageVariablies)
                {
                    string key = item.FiledName;
                    // A variable is read only when its field exists in the business info, except
                    // sequence variables (IsFSeq), which are read regardless.
                    if (info.ContainsKey(key) || item.IsFSeq)
                    {
                        string value = string.Empty;
                        string secondKey = string.Format("{{{0}}}", item.Key);
                        DynamicObject data = (rowData as WarnRowDynamicObject).DataRow;
                        // Base-data fields get their text from GetRefValue. When the row has a
                        // "<key>_Id" property, they also get a "{Key}_Code" entry holding that
                        // Id's string form.
                        if (item.IsBaseDataField)
                        {
                            value = GetRefValue(data, item, info);
                            if (data.DynamicObjectType.Properties.Contains(key + "_Id"))
                                returnValue[secondKey + "_Code"] = (data[key + "_Id"] ?? "").ToString();//引用基础资料字段编码
                        }
                        else if (!TryGetValueFromData(info, data, item, out value))
                        {
                            value = (data[key] ?? "").ToString();
                            // The stored status value is mapped to its StatusName, in the LCID
                            // language when one is set. First throws InvalidOperationException if
                            // no status item has that value.
                            if (item.IsBillStatusField)//如果是单据状态字段，设置为本地化后的值
                            {
                                if (this.LCID != null)
                                {
                                    Kingdee.BOS.LocaleValue localValue = item.StatusItems.First(x => x.StatusValue == value).StatusName;
                                    value = localValue[LCID.Value];
                                }
                                else
                                {
                                    value = (string)item.StatusItems.First(x => x.StatusValue == value).StatusName;
                                }
                            }
                        }
                        returnValue[secondKey] = value;
                    }
                }

            }

            return returnValue;
        }

        public bool TryGetValueFromData(BusinessInfo info, DynamicObject data, WarnMessageVeriable veriable, out string value)
        {
            value = string.Empty;
            // Only data-source variables are resolved here. The Field found by name is cached on
            // the variable, so later rows skip the lookup.
            if (veriable.IsBelongToWarnDataSource)
            {
                if (veriable.Field == null)
                {
                    Field field = info.GetField(veriable.FiledName);
                    if (field != null)
                    {
                        veriable.Field = field;
                    }
                }
                if (veriable.Field == null)
                {
                    return false;
                }
                // Non-decimal fields return false, and the caller then uses the raw value.
                if (veriable.Field is DecimalField)
                {
                    value = (data[veriable.FiledName] ?? "").ToString();
                    // The raw text is passed to DecimalFormatterUtil together with 2 and the
                    // field's DisplayByReallyPrecision flag.
                    value = DecimalFormatterUtil.FormatDisplayValue(value, 2, (veriable.Field as DecimalField).DisplayByReallyPrecision);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 格式化小数字段
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isDisplayByReallyPrecision"></param>
        /// <param name="iDecimal"></param>
        /// <returns></returns>
        private string FormatDisplayValue(string value, bool isDisplayByReallyPrecision, Int16 iDecimal)
        {
            string oldData = value;
            // A value is returned unchanged when it is blank or already shows iDecimal digits
            // after the point. For example, "1,234.5" with iDecimal 2 has length 7 and its point
            // at index 5, so 7-5-1 = 1 digit; the commas are removed and F2 gives "1234.50".
            if (value.Trim().Length > 0 && (value.Length - value.IndexOf(".") - 1 != iDecimal))
            {
                value = value.Replace(",", "");
                decimal dVal = decimal.Parse(value);
                // With iDecimal -1 or real-precision display, up to ten fractional digits are kept
                // and trailing zeros are dropped, so 2.50 becomes "2.5".
                if (isDisplayByReallyPrecision || iDecimal == -1)
                {
                    oldData = GetReallyPrecisionString(dVal.ToString("#.##########"));
                }
                else
                {
                    oldData = string.Format("{0:F" + iDecimal + "}", dVal);
                }
            }
            return oldData;
        }
        private string GetReallyPrecisionString(string strvalue)
        {
            // The "#.##########" format renders zero as an empty string, which is turned into "0"
            // here.
            if (strvalue.Length == 0)
            {
                return "0";
            }
            return strvalue;
        }
    }
}
