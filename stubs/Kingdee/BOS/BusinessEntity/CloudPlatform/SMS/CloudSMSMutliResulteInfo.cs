// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSMutliResulteInfo: the cloud SMS service's answer to a send to several phones, one detail a phone.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.CloudPlatform;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSMSMutliResulteInfo : CloudApiInfo
    {
        public List<Detail> detail { get; set; } = new List<Detail>();

        public class Detail
        {
            public string phone { get; set; }

            public int errcode { get; set; }

            public int fee { get; set; }

            public string desc { get; set; }
        }
    }
}
