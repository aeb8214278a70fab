// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.YunZhiJiaUnitProFieldEntityInfo: a field of a bill set up in the unified process.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class YunZhiJiaUnitProFieldEntityInfo
    {
        public string FieldName { get; set; }

        public string FieldType { get; set; }
    }
}
