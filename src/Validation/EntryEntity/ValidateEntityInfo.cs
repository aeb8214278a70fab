/*
 * Groups an entity with its field keys, table name and suffix list, plus the IsAllSplit,
 * IsAllLocale and HasNormalField flags; nothing here computes them, so callers fill them in.
 */
using Kingdee.BOS.Core.Metadata.EntityElement;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Validation.EntryEntity
{
    /// <summary>
    /// 实体校验信息
    /// </summary>
    public class ValidateEntityInfo
    {
        /// <summary>
        /// Starts with an empty suffix list and both IsAll flags true, so callers only need to
        /// clear them; FieldKeys stays null until it is set.
        /// </summary>
        public ValidateEntityInfo()
        {
            SuffixList = new List<string>();
            IsAllSplit = true;
            IsAllLocale = true;
        }

        public Entity Entity { get; set; }

        public List<string> FieldKeys { get; set; }

        public string TableName { get; set; }

        public List<string> SuffixList { get; set; }

        public bool IsAllSplit { get; set; }

        public bool IsAllLocale { get; set; }

        public bool HasNormalField { get; set; }
    }
}
