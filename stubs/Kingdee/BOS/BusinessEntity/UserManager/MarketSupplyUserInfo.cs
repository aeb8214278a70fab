// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.MarketSupplyUserInfo: the current user as the market service is told of it.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class MarketSupplyUserInfo
    {
        public string dbId { get; set; }

        public string kdUid { get; set; }

        public long userId { get; set; }

        public string username { get; set; }

        public string userPhone { get; set; }

        public string userEmail { get; set; }

        public string enterpriseName { get; set; }

        public string centerName { get; set; }

        public string centerUser { get; set; }

        public string centerUserPhone { get; set; }
    }
}
