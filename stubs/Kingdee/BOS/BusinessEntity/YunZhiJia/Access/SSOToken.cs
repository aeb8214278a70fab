// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.SSOToken: a single sign-on token of the mobile chat platform.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class SSOToken
    {
    }
}
