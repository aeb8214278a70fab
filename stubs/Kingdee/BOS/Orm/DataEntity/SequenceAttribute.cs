// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.SequenceAttribute: names the sequence the primary keys of a type are drawn from.
using System;

namespace Kingdee.BOS.Orm.DataEntity
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SequenceAttribute : Attribute
    {
        public string Key { get; set; }
    }
}
