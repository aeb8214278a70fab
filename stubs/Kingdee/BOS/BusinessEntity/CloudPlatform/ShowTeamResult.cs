// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.ShowTeamResult: the mobile chat platform team bound to a product instance.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class ShowTeamResult
    {
    }
}
