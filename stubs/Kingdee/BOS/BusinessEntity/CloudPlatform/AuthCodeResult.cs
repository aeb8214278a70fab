// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.AuthCodeResult: an authorisation code the cloud pass service returns.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class AuthCodeResult
    {
    }
}
