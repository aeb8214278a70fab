// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.CollectionPropertyAttribute: marks a property holding a collection of entities.
using System;

namespace Kingdee.BOS.Orm.DataEntity
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CollectionPropertyAttribute : Attribute
    {
        public string Alias { get; set; }

        public Type CollectionItemPropertyType { get; set; }
    }
}
