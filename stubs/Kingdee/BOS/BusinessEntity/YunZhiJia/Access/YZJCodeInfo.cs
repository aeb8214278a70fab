// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.YZJCodeInfo: an access code of the mobile chat platform.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class YZJCodeInfo
    {
    }
}
