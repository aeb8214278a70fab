// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.CopyData: a request body of the chat platform's unified to-do interface.
namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class CopyData : UnifiedProcessBaseData
    {
    }
}
