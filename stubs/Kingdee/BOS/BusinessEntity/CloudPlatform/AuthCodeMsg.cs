// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.AuthCodeMsg: a request for a user's authorisation code by product instance and user id.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class AuthCodeMsg
    {
        public AuthCodeMsg(string prod_inst_code, string uid, string refer_url)
        {
            this.prod_inst_code = prod_inst_code;
            this.uid = uid;
            this.refer_url = refer_url;
        }

        public string prod_inst_code { get; set; }

        public string uid { get; set; }

        public string refer_url { get; set; }

        public string target_id { get; set; }
    }
}
