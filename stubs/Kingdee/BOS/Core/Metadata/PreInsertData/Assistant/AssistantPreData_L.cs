// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.Assistant.AssistantPreData_L: an assistant data type's name and description in one locale, and its items'.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.Assistant
{
    public class AssistantPreData_L : AbstractPreInsertData_L
    {
        public string Description
        {
            get { return this.LocaleText("Description"); }
        }

        public List<AssistantPreDataEntry_L> items { get; set; } = new List<AssistantPreDataEntry_L>();
    }
}
