// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.Advertisements.AdvData: a notice and the passports it is meant for.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.K3BD.Advertisements
{
    [Serializable]
    public class AdvData
    {
        public Advertisement Advertisement { get; set; }

        public List<string> PassportIds { get; set; }
    }
}
