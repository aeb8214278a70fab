// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.ComplexPropertyAttribute: marks a property holding one entity.
using System;

namespace Kingdee.BOS.Orm.DataEntity
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ComplexPropertyAttribute : Attribute
    {
        public string Alias { get; set; }
    }
}
