// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.Assistant.AssistantPreDatas: the assistant data types a form's fields use, each once.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.Assistant
{
    public class AssistantPreDatas : AbstractPreInsertData
    {
        public List<IPreInsertData> items { get; set; } = new List<IPreInsertData>();

        public bool ContainItem(IPreInsertData data)
        {
            return this.items.Exists(p => string.Equals(p.Id, data.Id, StringComparison.OrdinalIgnoreCase));
        }
    }
}
