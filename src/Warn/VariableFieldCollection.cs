/*
 * A list of warn variable fields that skips duplicates when adding. The single add and the first
 * range add compare FieldName, while the detail-display range add compares Key; all three ignore
 * case through ToUpperInvariant. The Add and AddRange inherited from List still add without any
 * check.
 */
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Warn;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 扩展List类，实现AddRangeMegerFieldName方式
    /// </summary>
    public class VariableFieldCollection: List<WarnVariableField>
    {
        /// <summary>
        /// 添加对象，集合中已有FieldName相同的对象时不添加
        /// </summary>
        /// <param name="item"></param>
        public void AddMegerFieldName(WarnVariableField item)
        {
            WarnVariableField warnVariableField = null;
            foreach (WarnVariableField field in this)
            {
                // A linear scan, so each add costs one pass over the list; FieldName must be
                // non-null on both items, or ToUpperInvariant throws.
                if (field.FieldName.ToUpperInvariant() == item.FieldName.ToUpperInvariant())//动态列,属性需要按照FieldName匹配
                {
                    warnVariableField = field;
                    break;
                }
            }
            if (warnVariableField == null)
            {
                base.Add(item);
            }

        }
        /// <summary>
        /// 批量添加，每个对象添加时考虑它的FieldName匹配问题
        /// </summary>
        /// <param name="collection"></param>
        public void AddRangeMegerFieldName(IEnumerable<WarnVariableField> collection)
        {
            // Copying to a list lets matches be removed without touching the caller's sequence.
            // Each existing field removes only the first matching incoming item, so duplicates
            // inside the batch survive: existing "A" with incoming "a","a" still adds one "a".
            List<WarnVariableField> fields = collection.ToList();//需要添加的FIELD

            foreach (WarnVariableField item in this)
            {
                WarnVariableField sameField = fields.FirstOrDefault(c => item.FieldName.ToUpperInvariant() == c.FieldName.ToUpperInvariant());
                if (sameField != null)
                {
                    fields.Remove(sameField);
                }
            }
            if (fields.Count > 0)
            {
                base.AddRange(fields);
            }

        }
        /// <summary>
        /// 批量添加，每个对象添加时考虑它的Key匹配问题
        /// </summary>
        /// <param name="collection"></param>
        public void AddRangeMegerFieldNameForDetailDisplay(IEnumerable<WarnVariableField> collection)
        {
            List<WarnVariableField> fields = collection.ToList();//需要添加的FIELD

            foreach (WarnVariableField item in this)
            {
                // Same matching as the FieldName range add, but on Key, so Key must be non-null on
                // both sides.
                WarnVariableField sameField = fields.FirstOrDefault(c => item.Key.ToUpperInvariant() == c.Key.ToUpperInvariant());
                if (sameField != null)
                {
                    fields.Remove(sameField);
                }
            }
            if (fields.Count > 0)
            {
                base.AddRange(fields);
            }

        }
    }
}
