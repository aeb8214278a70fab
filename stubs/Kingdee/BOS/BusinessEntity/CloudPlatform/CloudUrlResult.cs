// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.CloudUrlResult: the cloud address of a public product.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class CloudUrlResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public List<string> Domain { get; set; }
    }
}
