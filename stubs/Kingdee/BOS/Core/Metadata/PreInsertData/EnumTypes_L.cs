// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.EnumTypes_L: the enums of a form in one locale, each once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class EnumTypes_L : AbstractPreInsertData_L
    {
        public List<IPreInsertData> items { get; set; } = new List<IPreInsertData>();

        public bool ContainType(EnumType_L enumType)
        {
            return this.items.Any(t => string.Equals(t.Id, enumType.Id, StringComparison.OrdinalIgnoreCase));
        }
    }
}
