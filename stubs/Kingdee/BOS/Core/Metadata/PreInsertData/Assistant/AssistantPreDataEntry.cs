// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.Assistant.AssistantPreDataEntry: an item of an assistant data type (BOS_ASSISTANTDATA_DETAIL), as read.
namespace Kingdee.BOS.Core.Metadata.PreInsertData.Assistant
{
    public class AssistantPreDataEntry : AbstractPreInsertData
    {
    }
}
