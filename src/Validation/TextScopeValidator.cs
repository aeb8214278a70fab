/*
 * Checks a text field by the character count of its value against the field's minimum and maximum
 * scope; any other field type goes to the base class check. CheckScope returns true when the value
 * is out of range. The two GetErrorMessage overloads build the failure text, and the row overload
 * adds the entity name and row number for entry rows.
 */
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 文本长度检测
    /// </summary>
    public class TextScopeValidator : ScopeValidator
    {
        #region Protected Method
        /// <summary>
        /// 检测数据是否在允许的范围
        /// </summary>
        /// <param name="field">字段</param>
        /// <param name="value">值</param>
        /// <returns>True 不符合，False 符合</returns>
        protected override bool CheckScope(Field field, object value)
        {
            if (field as TextField == null)
            {
                return base.CheckScope(field, value);
            }

            // Both limits at zero mean no length limit, so every value passes.
            if (field.MaxDataScope == 0 && field.MinDataScope == 0)
            {
                return false;
            }

            // Null counts as length 0. With limits 1 and 10, null fails, and "abc" (length 3)
            // passes.
            var val = value == null ? 0 : (value.ToString() ?? string.Empty).Length;

            // Both bounds are inclusive: with limits 1 and 10, lengths 1 and 10 pass and 11 fails.
            if (val < field.MinDataScope || val > field.MaxDataScope)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取错误消息
        /// </summary>
        /// <param name="field">字段</param>
        /// <returns>错误消息</returns>
        protected override string GetErrorMessage(Field field)
        {
            return string.Format(ResManager.LoadKDString("字段“{0}”的输入长度超出限定范围（{1},{2}）。", "002002030002410", SubSystemType.BASE), field.Name, field.MinDataScope, field.MaxDataScope);
        }

        /// <summary>
        /// 重载取错误定位字段
        /// </summary>
        /// <param name="field">字段</param>
        /// <param name="rowIndex">行索引</param>
        /// <returns>错误消息</returns>
        protected override string GetErrorMessage(Field field, int rowIndex)
        {
            if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity)
            {
                // rowIndex is zero-based, so it is shown plus one: index 0 appears as row 1.
                return string.Format(ResManager.LoadKDString("单据体实体【{0}】第【{1}】行分录字段{2}输入长度超出限定范围[{3}---{4}]", "002002000023373", SubSystemType.BASE)
                    , field.Entity.Name, rowIndex + 1, field.Name, field.MinDataScope, field.MaxDataScope);
            }
            // A field outside an entry entity has no row to report and gets the plain message.
            return GetErrorMessage(field);
        }
        #endregion
    }
}
