// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.ReferenceAttribute: marks a property holding the id of the object another property refers to.
using System;

namespace Kingdee.BOS.Orm.DataEntity
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ReferenceAttribute : Attribute
    {
        public ReferenceAttribute(string referenceObjectProperty)
        {
            this.ReferenceObjectProperty = referenceObjectProperty;
        }

        public string ReferenceObjectProperty { get; set; }
    }
}
