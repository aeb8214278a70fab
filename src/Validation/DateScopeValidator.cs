/*
 * Checks that a date-time field's value lies between the minimum and maximum configured on the
 * field, and builds the error text shown when it does not. ScopeValidator.Validate calls
 * CheckScope for each data entity and, on a true result, calls GetErrorMessage with the row index.
 * Fields that are not DateTimeField fall back to the base check.
 */
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using System;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 日期范围校验
    /// </summary>
    public class DateScopeValidator : ScopeValidator
    {
        /// <summary>
        /// 比较是否在数据范围超出范围
        /// </summary>
        /// <param name="field">BOS字段对象</param>
        /// <param name="value">值</param>
        /// <returns>超出范围则返回true</returns>
        protected override bool CheckScope(Field field, object value)
        {
            // Non-date fields go to the base class check, which never reports an error.
            if (!(field is DateTimeField))
            {
                return base.CheckScope(field, value);
            }
            bool error = true;
            var max = field.GetMaxDataScope();
            var min = field.GetMinDataScope();
            DateTime maxDay;
            // A blank or unparseable maximum means there is no upper bound.
            if (!DateTime.TryParse(max, out maxDay))
                maxDay = DateTime.MaxValue;
            DateTime minDay;
            // If the minimum fails to parse, minDay keeps DateTime.MinValue, so there is no lower
            // bound.
            DateTime.TryParse(min, out minDay);
            // When neither bound is configured, every value is accepted, including null.
            if (string.IsNullOrEmpty(max) && string.IsNullOrEmpty(min))
            {
                error = false;
            }
            else
            {
                // A null value with at least one bound set leaves error true, so it is reported as
                // out of range.
                if (value != null)
                {
                    DateTime input;
                    // An unparseable value becomes DateTime.MinValue, so it fails whenever a
                    // parsed minimum later than DateTime.MinValue is set.
                    DateTime.TryParse(value.ToString(), out input);
                    // Both ends are inclusive, so a value equal to the minimum or the maximum
                    // passes.
                    if (input >= minDay && input <= maxDay)
                        error = false;
                }
            }
            return error;
        }

        protected override string GetErrorMessage(Field field)
        {
            // Blank bounds are shown as N/A instead of leaving an empty slot in the range text.
            return string.Format(ResManager.LoadKDString("字段{0}输入日期超出限定范围[{1}---{2}]", "002002030002326", SubSystemType.BD, new object[0]), field.Name, string.IsNullOrWhiteSpace(field.GetMinDataScope()) ? "N/A" : field.GetMinDataScope(), string.IsNullOrWhiteSpace(field.GetMaxDataScope()) ? "N/A" : field.GetMaxDataScope());
        }

        protected override string GetErrorMessage(Field field, int rowIndex)
        {
            if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity)
            {
                // rowIndex is zero-based, so rowIndex + 1 shows the first entry row as row 1.
                return string.Format(ResManager.LoadKDString("单据体实体【{0}】第【{1}】行分录字段{2}输入日期超出限定范围[{3}---{4}]", "002002000023374", SubSystemType.BD, new object[0]), new object[] { field.Entity.Name, rowIndex + 1, field.Name, string.IsNullOrWhiteSpace(field.GetMinDataScope()) ? "N/A" : field.GetMinDataScope(), string.IsNullOrWhiteSpace(field.GetMaxDataScope()) ? "N/A" : field.GetMaxDataScope() });
            }
            else
            {
                // Fields outside an entry entity have no row, so the message without a row number
                // is used.
                return this.GetErrorMessage(field);
            }
        }
    }
}
