// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.WriteBackType: how a write-back rule writes: add, allow excess, close (2), reverse, write again, or carry a value.
namespace Kingdee.BOS.Core.BusinessFlow
{
    public enum WriteBackType
    {
        Normal = 0,
        Over = 1,
        Close = 2,
        Verse = 3,
        重复反写 = 4,
        CVal = 5
    }
}
