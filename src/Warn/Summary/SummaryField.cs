/*
 * Defines accumulators that fold warn variable values into one summary value per field. A
 * SummaryField is fed values one at a time through SummaryValue and is then read through Value or
 * ValueString. The count variant counts distinct non-null values by their text. The sum variant
 * adds the values that parse as decimals. SummaryResult is a list of such fields for one set of
 * messages and serialises their names and text values to JSON.
 */
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Summary
{
    /// <summary>
    /// 汇总字段
    /// </summary>
    public abstract class SummaryField
    {
        public WarnVariableField WarnVariableField { get; private set; }

        public SummaryField(WarnVariableField filed)
        {
            this.WarnVariableField = filed;
        }
        /// <summary>
        /// 字段值
        /// </summary>
        public abstract object Value { get; }

        public abstract string ValueString { get; }

        /// <summary>
        /// Null until SetLCID is called; only the sum field reads it, falling back to 2052.
        /// </summary>
        public int? LCID { get; private set; }

        /// <summary>
        /// 设置语言ID
        /// </summary>
        /// <param name="lcid"></param>
        public void SetLCID(int lcid)
        {
            this.LCID = lcid;
        }

        public abstract void SummaryValue(object val);
    }

    /// <summary>
    /// 计数字段
    /// </summary>
    public class SummaryCountField : SummaryField
    {
        public SummaryCountField(WarnVariableField filed) : base(filed)
        {
            this.CountValues=new List<string>();
        }

        /// <summary>
        /// 总条数
        /// </summary>
        public int CountValue { get; private set; }

        public override object Value
        {
            get
            {
                return this.CountValue;
            }
        }

        public override string ValueString
        {
            get
            {
                return this.CountValue.ToString();
            }
        }

        /// <summary>
        /// Text of each distinct value seen so far; the list Contains check makes each call cost
        /// grow with the number of distinct values already counted.
        /// </summary>
        List<string> CountValues { get;  set; }

        public override void SummaryValue(object val)
        {
            if (val == null)
            {
                return;
            }
            string key = val.ToString();
            // Counts distinct values by their string form, e.g. inputs 5, "5", null and 7 give
            // CountValue 2, because 5 and "5" share the text "5" and null is ignored.
            if (!this.CountValues.Contains(key))
            {
                this.CountValues.Add(key);
                this.CountValue += 1;
            }
        }
    }

    public class SummaryResult : List<SummaryField>
    {
        public SummaryResult(List<WarnMessageItem> warnMessageItemList)
        {
            WarnMessageItemList = warnMessageItemList;
        }

        public string GetSummaryResultKeyValueJsonString()
        {
            Dictionary<string, string> keyValue = new Dictionary<string, string>();
            foreach (var field in this)
            {
                // The first field with a given name wins and later duplicates are dropped instead
                // of throwing, unlike the Add-based dictionary in GroupSummaryResult.
                if (!keyValue.ContainsKey(field.WarnVariableField.Field))
                {
                    keyValue.Add(field.WarnVariableField.Field,field.ValueString);
                }
            }
            return KDObjectConverter.SerializeObject(keyValue);
        }

        /// <summary>
        /// 预警消息集合
        /// </summary>
        public List<WarnMessageItem> WarnMessageItemList { get; private set; }
    }

    /// <summary>
    /// 求和字段
    /// </summary>
    public class SummarySumField : SummaryField
    {
        public SummarySumField(WarnVariableField filed) : base(filed)
        {
        }

        /// <summary>
        /// 总值
        /// </summary>
        public decimal SummValue { get; private set; }

        public override object Value
        {
            get
            {
                return this.SummValue;
            }
        }

        public override string ValueString
        {
            get
            {
                // A decimal form field is formatted with that field's display rules in the chosen
                // language; a missing FormField, or one of another type, falls through to the
                // two-decimal format.
                if (this.WarnVariableField.FormField is DecimalField)
                {
                    int lcid = LCID.HasValue ? LCID.Value : 2052;

                    return DecimalVariableValueReader.GetFormatDisplayValue(this.WarnVariableField.FormField as DecimalField, this.SummValue.ToString(), lcid);
                }
                else
                {
                    // Builds the format "{0:F2}", so a sum of 3.456 renders as 3.46 in the current
                    // culture.
                    return string.Format("{0:F" + 2 + "}", this.SummValue);
                }

            }
        }

        public override void SummaryValue(object val)
        {
            if (val == null)
            {
                return;
            }
            decimal dmvalue = 0;
            // Values that do not parse as a decimal in the current culture are ignored, e.g. 1.5,
            // "abc" and "2" sum to 3.5; a sum beyond decimal's range throws OverflowException.
            if (decimal.TryParse(val.ToString(), out dmvalue))
            {
                this.SummValue = this.SummValue + dmvalue;
            }
        }
    }
}
