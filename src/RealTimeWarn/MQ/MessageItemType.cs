/*
 * Message item kinds with explicit values, None as 0 and Normal as 1.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public enum MessageItemType
    {
        None = 0,
        Normal = 1
    }
}
