// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.Assistant.AssistantPreDataEntry_L: an assistant data item's value and description in one locale.
namespace Kingdee.BOS.Core.Metadata.PreInsertData.Assistant
{
    public class AssistantPreDataEntry_L : AbstractPreInsertData_L
    {
        public string DataValue
        {
            get { return this.LocaleText("DataValue"); }
        }

        public string Description
        {
            get { return this.LocaleText("Description"); }
        }
    }
}
