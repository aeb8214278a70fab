// Stand-in for the platform's Kingdee.BOS.OutputPropertyAttribute: marks a logical unit's property that the policy engine writes back into the option's variable of that name.
using System;

namespace Kingdee.BOS
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutputPropertyAttribute : Attribute
    {
    }
}
