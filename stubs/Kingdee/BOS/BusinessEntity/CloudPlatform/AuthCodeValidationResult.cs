// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.AuthCodeValidationResult: the cloud pass service's check of an authorisation code.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class AuthCodeValidationResult
    {
    }
}
