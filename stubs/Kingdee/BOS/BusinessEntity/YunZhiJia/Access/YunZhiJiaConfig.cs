// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.YunZhiJiaConfig: the mobile chat platform configuration sent to the light management centre.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class YunZhiJiaConfig
    {
    }
}
