// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.YunZhiJiaUserExist: whether a phone or mail is a mobile chat platform account.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class YunZhiJiaUserExist
    {
    }
}
