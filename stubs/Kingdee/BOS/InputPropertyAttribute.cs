// Stand-in for the platform's Kingdee.BOS.InputPropertyAttribute: marks a logical unit's property that the policy engine fills from the option's variable of that name.
using System;

namespace Kingdee.BOS
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InputPropertyAttribute : Attribute
    {
    }
}
