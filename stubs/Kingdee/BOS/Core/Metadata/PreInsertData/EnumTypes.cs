// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.EnumTypes: the enums of a form, each once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class EnumTypes : AbstractPreInsertData
    {
        public List<IPreInsertData> items { get; set; } = new List<IPreInsertData>();

        public bool ContainType(EnumType enumType)
        {
            return this.items.Any(t => string.Equals(t.Id, enumType.Id, StringComparison.OrdinalIgnoreCase));
        }
    }
}
