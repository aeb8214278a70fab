/*
 * Builds a summary for a list of warning message items. Each configured field becomes a count
 * field or a sum field and is added to a SummaryResult created from the items. Then every item's
 * row value for every field is read through VariableValueReader.TryGetValue and fed into that
 * field's accumulator. A value that cannot be read is skipped for that field, and the other fields
 * and items are still processed.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.App.Core.Warn.Summary;
using Kingdee.BOS.App.Core.Warn.Variable;

namespace Kingdee.BOS.App.Core.Warn.Arithmetic
{
    /// <summary>
    /// 汇总运算器
    /// </summary>
    public class SummaryArithmetic
    {
        /// <summary>
        /// 包含字段值的读取器
        /// </summary>
        public IVariableValueReader VariableValueReader { get; set; }

        /// <summary>
        /// 需要进行汇总的字段
        /// </summary>
        public List<WarnVariableField> SummaryFields { get; private set; }

        public SummaryArithmetic(List<WarnVariableField> sumaryFields)
        {
            this.SummaryFields = sumaryFields;
        }

        public SummaryResult Sumary(List<WarnMessageItem> warnMessageItems)
        {
            //业务变量结果
            SummaryResult buResult = new SummaryResult(warnMessageItems);

            SummaryField buSummaryField;
            foreach (var item in this.SummaryFields)
            {
                buSummaryField = null;
                // Any IsCount value other than true gives a sum field.
                if (item.IsCount == true)
                {
                    buSummaryField = new SummaryCountField(item);
                }
                else
                {
                    buSummaryField = new SummarySumField(item);
                }
                // The reader's LCID is passed on to each field when a reader is set.
                if (VariableValueReader != null)
                {
                    buSummaryField.SetLCID(VariableValueReader.LCID);
                }
                buResult.Add(buSummaryField);
            }
            // With no summary fields, the data loop is skipped, and the result holds only the
            // items it was built from.
            if (buResult.Count > 0)
            {
                
                object warnDataValue;
                foreach (var warnMessageItem in warnMessageItems)
                {
                    foreach (var item in buResult)
                    {
                        warnDataValue = null;
                        if (VariableValueReader.TryGetValue(warnMessageItem.WarnRowData, item.WarnVariableField, out warnDataValue))
                        {
                            item.SummaryValue(warnDataValue);
                        }
                    }
                }
            }

            return buResult;
        }
    }
}
