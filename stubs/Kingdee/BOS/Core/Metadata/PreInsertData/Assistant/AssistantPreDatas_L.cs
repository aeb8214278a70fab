// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.Assistant.AssistantPreDatas_L: the assistant data types a form's fields use, each once.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.Assistant
{
    public class AssistantPreDatas_L : AbstractPreInsertData_L
    {
        public List<IPreInsertData> items { get; set; } = new List<IPreInsertData>();

        public bool ContainItem(IPreInsertData data)
        {
            return this.items.Exists(p => string.Equals(p.Id, data.Id, StringComparison.OrdinalIgnoreCase));
        }
    }
}
