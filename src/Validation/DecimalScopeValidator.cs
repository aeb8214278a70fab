/*
 * Checks a decimal field's value against its configured range by delegating to
 * DecimalField.CheckScope. ScopeValidator.Validate treats the result as the out-of-range flag.
 * Other field types fall back to the base check, which never reports an error. The error texts
 * name the field and, for entry rows, the entity and the 1-based row.
 */
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 数量范围校验
    /// </summary>
    public class DecimalScopeValidator : ScopeValidator
    {
        /// <summary>
        /// 比较是否在数据范围超出范围
        /// </summary>
        /// <param name="field">BOS字段对象</param>
        /// <param name="value">值</param>
        /// <returns>超出范围则返回true</returns>
        protected override bool CheckScope(Field field, object value)
        {
            if (!(field is DecimalField))
            {
                return base.CheckScope(field, value);
            }
            // The field's own range check decides the outcome, and a true result is reported as an
            // error.
            return (field as DecimalField).CheckScope(value);
        }

        protected override string GetErrorMessage(Field field)
        {
            // Unlike the date messages, blank bounds are inserted as they are, with no N/A
            // substitution.
            return string.Format(ResManager.LoadKDString("字段{0}输入数值超出限定范围[{1}---{2}]", "002002030002329", SubSystemType.BD, new object[0]), field.Name, field.GetMinDataScope(), field.GetMaxDataScope());
        }

        protected override string GetErrorMessage(Field field, int rowIndex)
        {
            if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity)
            {
                // rowIndex is zero-based, so rowIndex + 1 gives the row number shown to the user.
                return string.Format(ResManager.LoadKDString("单据体实体【{0}】第【{1}】行分录字段{2}输入数值超出限定范围[{3}---{4}]", "002002000023371", SubSystemType.BD, new object[0]), new object[] { field.Entity.Name, rowIndex + 1, field.Name, field.GetMinDataScope(), field.GetMaxDataScope() });
            }
            else
            {
                return this.GetErrorMessage(field);
            }
        }
    }
}
