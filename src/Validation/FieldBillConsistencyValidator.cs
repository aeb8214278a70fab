/*
 * Checks that a field has the same value on every row that belongs to one bill, the reverse of the
 * repeat check it inherits from. Items are grouped first by their parent data entity and then by
 * value; a bill whose rows carry more than one distinct value gets a single error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 单据一致性校验器
    /// </summary>
    public class FieldBillConsistencyValidator : FieldBillRepeatValidator
    {
        /// <summary>
        /// The express must be non-empty and contain a ':' or the validator throws before any row
        /// is checked.
        /// </summary>
        protected override void CheckValidationExpress()
        {
            if (string.IsNullOrEmpty(this.Validation.Express) || this.Validation.Express.IndexOf(':') < 0)
            {
                throw new ApplicationException(ResManager.LoadKDString("未配置要进行一致性检查的字段，请先设置一致性检查字段！", "002002030034259", SubSystemType.BOS));
            }
        }

        protected override void AddValidationErrors(IEnumerable<StringItem> items, ValidateContext validateContext, Context ctx, Entity entity, Field field, bool bLocaleValue)
        {
            // Rows are grouped by their parent data entity, so values are only compared within one
            // bill, never across bills.
            var billGroups = items.GroupBy((item) =>
            {
                return item.ExtendedDataEntity.DataEntity.Parent;
            }).ToList();
            billGroups.ForEach((billItems) =>
            {
                var groups = billItems.GroupBy((item) =>
                {
                    // Null, empty and whitespace values all fall into the "" group, so a blank row
                    // counts as one distinct value against filled rows.
                    return ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.StringValue) ? "" : item.StringValue;
                }).ToList();
                // GroupBy keeps first-seen order, so for values A, A, B the groups are "A" (row 1)
                // and "B" (row 3), and the message lists rows "1、3" with values "A" and "B".
                if (groups.Count() > 1)
                {
                    // The error is attached to the first row of the second group, the first row
                    // that differs from the bill's leading value.
                    var head = groups[1].First().ExtendedDataEntity; //group[1]为顺位第一个不一致的head头
                    validateContext.AddError(head.DataEntity, new ValidationErrorInfo(this.Validation.DisplayToFieldKey as string, base.GetHeadPkValue(head.DataEntity),
                    head.DataEntityIndex, head.RowIndex, "E5",
                    string.Format(ResManager.LoadKDString("第{0}行，字段{1}的值{2}不一致，请检查。", "002002030034260", SubSystemType.BOS), string.Join("、", groups.Select<IGrouping<string, StringItem>, int>(g => g.First().ExtendedDataEntity.RowIndex + 1)), field.Name, string.Join("、", groups.Select(g => string.Format("\"{0}\"", this.GetStringValue(field, g.First()))))),
                    field.Name, this.Level));
                }
            });
        }
    }
}
