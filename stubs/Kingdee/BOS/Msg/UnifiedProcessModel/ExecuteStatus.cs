// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.ExecuteStatus: how a unified to-do call ended.
namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public enum ExecuteStatus
    {
        Success = 0,
        OtherException = 1
    }
}
