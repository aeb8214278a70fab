// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.LogicOperate: how a filter row joins the next.
namespace Kingdee.BOS.Core.CommonFilter
{
    public enum LogicOperate
    {
        AND = 0,
        OR = 1
    }
}
