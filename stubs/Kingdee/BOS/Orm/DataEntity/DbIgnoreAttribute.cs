// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DbIgnoreAttribute: marks a property that is not stored in the database.
using System;

namespace Kingdee.BOS.Orm.DataEntity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class DbIgnoreAttribute : Attribute
    {
    }
}
