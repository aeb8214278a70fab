// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.AuthCodeRequest: a request for an authorisation code to the cloud pass service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class AuthCodeRequest
    {
        public AuthCodeRequest(string access_token, string refer_url)
        {
            this.access_token = access_token;
            this.refer_url = refer_url;
        }

        public string access_token { get; set; }

        public string refer_url { get; set; }

        public string target_id { get; set; }
    }
}
