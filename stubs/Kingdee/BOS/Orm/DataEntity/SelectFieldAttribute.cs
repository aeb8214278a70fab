// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.SelectFieldAttribute: ties a property of a query's row to the field and column it reads.
using System;

namespace Kingdee.BOS.Orm.DataEntity
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SelectFieldAttribute : Attribute
    {
        public string Key { get; set; }

        public string FieldName { get; set; }
    }
}
