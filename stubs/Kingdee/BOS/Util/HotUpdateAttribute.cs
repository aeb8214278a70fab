// Stand-in for the platform's Kingdee.BOS.Util.HotUpdateAttribute: marks a service class the server may reload while running.
using System;

namespace Kingdee.BOS.Util
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public sealed class HotUpdateAttribute : Attribute
    {
    }
}
