// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DataEntityTypeAttribute: marks a class as a data entity type and names its table.
using System;

namespace Kingdee.BOS.Orm.DataEntity
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class DataEntityTypeAttribute : Attribute
    {
        public string Alias { get; set; }
    }
}
