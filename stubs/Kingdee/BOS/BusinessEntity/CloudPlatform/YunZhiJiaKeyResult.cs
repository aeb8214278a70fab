// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.YunZhiJiaKeyResult: the key of a product instance on the mobile chat platform.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class YunZhiJiaKeyResult
    {
        public KeyData data { get; set; }

        public class KeyData
        {
            public string eid { get; set; }

            public string key { get; set; }

            public byte[] KeyBinary { get; set; }
        }
    }
}
