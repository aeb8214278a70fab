// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.YunZhiJiaUnitProBillInfo: a bill set up in the mobile chat platform's unified process.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class YunZhiJiaUnitProBillInfo
    {
        public string BillFormId { get; set; }

        public string BillName { get; set; }

        public List<YunZhiJiaUnitProFieldEntityInfo> FieldEntityInfos { get; set; }
    }
}
