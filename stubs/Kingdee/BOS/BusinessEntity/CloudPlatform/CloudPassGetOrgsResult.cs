// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.CloudPassGetOrgsResult: the organisations the cloud pass service lists for a token.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class CloudPassGetOrgsResult
    {
    }
}
